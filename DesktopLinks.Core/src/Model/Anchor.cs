namespace DesktopLinks.Core.Model;

/// <summary>Which corner a widget is pinned to.</summary>
public enum Anchor
{
    /// <summary>
    /// TopLeft has value 0, so it is default(Anchor).
    /// </summary>
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
