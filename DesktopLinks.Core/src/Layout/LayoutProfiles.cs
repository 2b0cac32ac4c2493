using System.Globalization;
using DesktopLinks.Core.Model;

namespace DesktopLinks.Core.Layout;

/// <summary>
/// One placement per monitor arrangement: a widget moved on the laptop alone keeps its place on
/// the docked screens, and returns there when the arrangement comes back.
/// </summary>
public static class LayoutProfiles
{
    /// <summary>Names the arrangement by each monitor's Id and bounds, sorted by Id; "" without monitors.</summary>
    public static string Key(IReadOnlyList<MonitorArea> monitors) =>
        string.Join("|", monitors
            .OrderBy(m => m.Id, StringComparer.Ordinal)
            .Select(m => string.Create(CultureInfo.InvariantCulture,
                $"{m.Id}@{m.Bounds.Left},{m.Bounds.Top},{m.Bounds.Width}x{m.Bounds.Height}")));

    /// <summary>Keeps the node's placement for the arrangement; nothing for "".</summary>
    public static void Remember(WidgetNode node, string key)
    {
        if (key.Length == 0)
            return;
        (node.Layouts ??= new())[key] = node.Placement;
    }

    /// <summary>Puts back the placement kept for the arrangement; false when none is kept.</summary>
    public static bool Restore(WidgetNode node, string key)
    {
        if (node.Layouts?.TryGetValue(key, out var placement) != true)
            return false;
        node.Placement = placement!;
        return true;
    }
}
