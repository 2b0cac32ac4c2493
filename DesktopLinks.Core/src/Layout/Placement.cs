using DesktopLinks.Core.Model;

namespace DesktopLinks.Core.Layout;

/// <summary>
/// Where a widget sits: a corner of a monitor's work area and the offset from it in DIP. Stored
/// as a whole and never changed in place, so a kept layout can share the instance.
/// </summary>
public sealed record Placement
{
    /// <summary>The monitor's Id; "" resolves to the primary monitor.</summary>
    public string Monitor { get; init; } = "";

    public Anchor Anchor { get; init; }

    /// <summary>Distance from the anchor's vertical edge, in DIP.</summary>
    public double X { get; init; }

    /// <summary>Distance from the anchor's horizontal edge, in DIP.</summary>
    public double Y { get; init; }
}
