namespace DesktopLinks.Core.Links;

/// <summary>Reordering by drag and drop.</summary>
public static class ListOrder
{
    /// <summary>
    /// Moves the item at <paramref name="from"/> into the gap <paramref name="index"/> names in the
    /// list as it was (0 before the first, Count after the last; clamped) and returns its new
    /// index. Dropping into the gap just before or after the item itself leaves it where it is.
    /// </summary>
    public static int Move<T>(IList<T> list, int from, int index)
    {
        index = Math.Clamp(index, 0, list.Count);
        // Taking the item out closes its own gap, so every gap behind it moves up by one.
        var to = index > from ? index - 1 : index;
        if (to == from)
            return from;
        var item = list[from];
        list.RemoveAt(from);
        list.Insert(to, item);
        return to;
    }
}
