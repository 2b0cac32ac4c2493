/*
 * Covers the geometry for placing widget windows and the colour helpers. PlacementMath converts a
 * placement in device-independent units, anchored to a monitor corner, into pixels on that
 * monitor's work area and back. It also resolves a monitor by name and snaps dragged or resized
 * rectangles to a grid. LayoutProfiles keeps one placement per monitor arrangement on a widget,
 * and Argb and ColorMath parse and print colours and convert between RGB and HSV. The shared
 * monitor A is primary, with a 1920 × 1040 work area at scale 1.5.
 */
using DesktopLinks.Core.Layout;
using DesktopLinks.Core.Model;

namespace DesktopLinks.Core.Tests;

public sealed class LayoutTests
{
    private static readonly MonitorArea Monitor = new("A", new PixelRect(0, 0, 1920, 1040), 1.5, true);

    [Fact]
    public void PlacementTurnsIntoPixelsAndBack()
    {
        var topLeft = new Placement { Monitor = "A", X = 100, Y = 50 };
        var bottomRight = new Placement { Monitor = "A", Anchor = Anchor.BottomRight, X = 10, Y = 20 };

        // Top-left offsets scale directly: 100 × 1.5 = 150 and 50 × 1.5 = 75, and the 200 × 100
        // size becomes 300 × 150 pixels.
        Assert.Equal(new PixelRect(150, 75, 300, 150), PlacementMath.ToPixels(topLeft, 200, 100, Monitor));
        var window = PlacementMath.ToPixels(bottomRight, 200, 100, Monitor);
        // Bottom-right offsets count inward from the work area's corner: 1920 − 15 − 300 = 1605
        // and 1040 − 30 − 150 = 860.
        Assert.Equal(new PixelRect(1605, 860, 300, 150), window);
        // FromPixels recovers both the anchor and the offsets for these two windows.
        Assert.Equal(bottomRight, PlacementMath.FromPixels(window, Monitor));
        Assert.Equal(topLeft, PlacementMath.FromPixels(new PixelRect(150, 75, 300, 150), Monitor));
    }

    [Fact]
    public void CollapsedWindowKeepsItsTopAndStaysOnTheWorkArea()
    {
        var bottomRight = new Placement { Anchor = Anchor.BottomRight, X = 10, Y = 20 };
        var farAway = new Placement { X = 5000, Y = -300 };

        // Collapsed to 36 DIP (54 px), the window keeps the top it has at full height, 860,
        // instead of sliding down to the bottom edge.
        Assert.Equal(new PixelRect(1605, 860, 300, 54), PlacementMath.ToPixels(bottomRight, 200, 100, Monitor, shownHeightDip: 36));
        // An X of 5000 would leave the work area, so the window is pulled back to 1920 − 300 =
        // 1620, and the negative Y is raised to 0.
        Assert.Equal(new PixelRect(1620, 0, 300, 150), PlacementMath.ToPixels(farAway, 200, 100, Monitor));
    }

    [Fact]
    public void UnknownMonitorResolvesToPrimaryThenFirst()
    {
        var second = new MonitorArea("B", new PixelRect(1920, 0, 1920, 1080), 1, false);

        // Resolution order is the named monitor, else the primary one, else the first in the list.
        Assert.Same(second, PlacementMath.Resolve("B", [Monitor, second]));
        Assert.Same(Monitor, PlacementMath.Resolve("weg", [second, Monitor]));
        Assert.Same(second, PlacementMath.Resolve("weg", [second, Monitor with { Primary = false }]));
    }

    [Fact]
    public void SnappingMovesOnlyTheDraggedEdges()
    {
        var work = new PixelRect(0, 0, 1920, 1040);
        var current = new PixelRect(0, 0, 100, 100);

        // Halves round away from the origin: 30 becomes 40.
        Assert.Equal(new PixelRect(40, 20, 100, 100), PlacementMath.SnapMove(new PixelRect(30, 29, 100, 100), work, 20));
        // Only the right edge moved: 113 is 5.65 cells and becomes 120, while the left edge stays
        // at 0.
        Assert.Equal(new PixelRect(0, 0, 120, 100), PlacementMath.SnapResize(new PixelRect(0, 0, 113, 100), current, work, 20));
        // Here the left edge moved from 0 to −7; it snaps back to 0 while the right edge stays at
        // 100, giving width 100.
        Assert.Equal(new PixelRect(0, 0, 100, 100), PlacementMath.SnapResize(new PixelRect(-7, 0, 107, 100), current, work, 20));
        // Snapped below one cell: the unsnapped rectangle stays.
        Assert.Equal(new PixelRect(0, 0, 9, 100), PlacementMath.SnapResize(new PixelRect(0, 0, 9, 100), current, work, 20));
    }

    [Fact]
    public void EachArrangementKeepsItsOwnPlacement()
    {
        var left = new MonitorArea("A", new PixelRect(0, 0, 1920, 1040), 1, true) { Bounds = new PixelRect(0, 0, 1920, 1080) };
        var right = new MonitorArea("B", new PixelRect(1920, 0, 1920, 1040), 1, false) { Bounds = new PixelRect(1920, 0, 1920, 1080) };
        // The key depends on Bounds: changing only A's Bounds below yields a key with nothing
        // stored under it.
        var docked = LayoutProfiles.Key([left, right]);
        var laptop = LayoutProfiles.Key([left]);
        var node = new WidgetNode { Placement = new Placement { Monitor = "B", X = 10 } };

        LayoutProfiles.Remember(node, docked);
        node.Placement = new Placement { Monitor = "A", X = 20 };
        LayoutProfiles.Remember(node, laptop);

        // Restore puts back the placement remembered for this key, replacing the later one for the
        // single-monitor arrangement.
        Assert.True(LayoutProfiles.Restore(node, docked));
        Assert.Equal(new Placement { Monitor = "B", X = 10 }, node.Placement);
        // For an unknown arrangement Restore returns false and leaves the current placement
        // untouched.
        Assert.False(LayoutProfiles.Restore(node, LayoutProfiles.Key([left with { Bounds = new PixelRect(0, 0, 2560, 1440) }])));
        Assert.Equal("B", node.Placement.Monitor);
    }

    [Fact]
    public void ArrangementKeyIgnoresOrderAndIsEmptyWithoutMonitors()
    {
        var a = new MonitorArea("A", new PixelRect(0, 0, 10, 10), 1, true);
        var b = new MonitorArea("B", new PixelRect(10, 0, 10, 10), 1, false);
        var node = new WidgetNode();

        Assert.Equal(LayoutProfiles.Key([a, b]), LayoutProfiles.Key([b, a]));
        Assert.Equal("", LayoutProfiles.Key([]));
        // With no monitors the key is empty, and remembering under it leaves Layouts null instead
        // of adding an entry.
        LayoutProfiles.Remember(node, "");
        Assert.Null(node.Layouts);
    }

    [Fact]
    public void HexColoursParseAndPrint()
    {
        // Eight hex digits read as alpha, red, green and blue; six digits get an opaque FF alpha.
        Assert.True(Argb.TryParse("#99203050", out var tinted));
        Assert.Equal(new Argb(0x99, 0x20, 0x30, 0x50), tinted);
        Assert.True(Argb.TryParse("#ffaabb", out var opaque));
        Assert.Equal("#FFFFAABB", opaque.ToHex());
        Assert.Equal("#203050", tinted.ToRgbHex());
        // AppearanceViewModel cuts the alpha out of ToHex().
        Assert.Equal(tinted.ToRgbHex(), tinted.ToHex().Remove(1, 2));
    }

    /// <summary>
    /// TryParse needs a leading '#' with no whitespace before it and exactly six or eight hex
    /// digits.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("203050")]
    [InlineData("#20305")]
    [InlineData("#2030G0")]
    [InlineData(" #203050")]
    public void MalformedColoursAreRefused(string? text) => Assert.False(Argb.TryParse(text, out _));

    [Fact]
    public void HsvMatchesKnownColours()
    {
        Assert.Equal((0.0, 1.0, 1.0), ColorMath.ToHsv(255, 0, 0));
        // For 0x20, 0x30, 0x50 the maximum is 80 and the minimum 32, so saturation is 48 / 80 =
        // 0.6 and, with blue largest, hue is 240 + 60 × (32 − 48) / 48 = 220.
        var (hue, saturation, value) = ColorMath.ToHsv(0x20, 0x30, 0x50);
        Assert.Equal(220, hue, 6);
        Assert.Equal(0.6, saturation, 6);
        Assert.Equal(80 / 255.0, value, 6);
        // Red with blue lies below 360, not below 0.
        Assert.Equal(330, ColorMath.ToHsv(255, 0, 127).Hue, 0);
        // Grey has no chroma, so its hue and saturation are both 0.
        Assert.Equal((0.0, 0.0), (ColorMath.ToHsv(128, 128, 128).Hue, ColorMath.ToHsv(128, 128, 128).Saturation));
        // A hue of 360 wraps round to red.
        Assert.Equal(((byte)255, (byte)0, (byte)0), ColorMath.FromHsv(360, 1, 1));
    }

    [Fact]
    public void HsvRoundTripKeepsEveryColour()
    {
        // Steps of 15 reach 255 exactly, giving 18 values per channel and 5832 colours in all.
        for (var r = 0; r < 256; r += 15)
        for (var g = 0; g < 256; g += 15)
        for (var b = 0; b < 256; b += 15)
        {
            var (hue, saturation, value) = ColorMath.ToHsv((byte)r, (byte)g, (byte)b);
            // The sliders carry saturation and value as percent.
            Assert.Equal(((byte)r, (byte)g, (byte)b), ColorMath.FromHsv(hue, saturation * 100 / 100, value * 100 / 100));
        }
    }
}
