using DesktopLinks.Core.Model;

namespace DesktopLinks.Core.Layout;

/// <summary>Geometry shared by the Manager and the desktop components.</summary>
public static class PlacementMath
{
    /// <summary>The monitor with <paramref name="monitorId"/>; primary, else first.</summary>
    public static MonitorArea Resolve(string monitorId, IReadOnlyList<MonitorArea> monitors) =>
        monitors.FirstOrDefault(m => m.Id == monitorId)
        ?? monitors.FirstOrDefault(m => m.Primary)
        ?? monitors[0];

    /// <summary>Pixel rectangle of a window on a monitor.</summary>
    /// <param name="placement">The stored placement.</param>
    /// <param name="widthDip">Window width in device-independent pixels.</param>
    /// <param name="heightDip">Expanded window height in device-independent pixels.</param>
    /// <param name="monitor">The monitor.</param>
    /// <param name="shownHeightDip">Window height on screen; collapsed windows shrink.</param>
    /// <returns>Work-area-clamped pixels.</returns>
    public static PixelRect ToPixels(Placement placement, double widthDip, double heightDip,
        MonitorArea monitor, double? shownHeightDip = null)
    {
        // Width, height and offsets are all scaled by the monitor's Scale, so at Scale 1.5 a 200
        // DIP width becomes 300 pixels.
        var width = Round(widthDip * monitor.Scale);
        var height = Round(heightDip * monitor.Scale);
        // Clamping uses the shown height, so a collapsed window can sit lower than the expanded
        // one would allow.
        var shown = Round((shownHeightDip ?? heightDip) * monitor.Scale);
        var offsetX = Round(placement.X * monitor.Scale);
        var offsetY = Round(placement.Y * monitor.Scale);

        var work = monitor.Work;
        // Right anchors measure X from the right edge to the window's right side, so the offset
        // grows leftward.
        var left = placement.Anchor is Anchor.TopLeft or Anchor.BottomLeft
            ? work.Left + offsetX
            : work.Right - offsetX - width;
        // Bottom anchors subtract the expanded height, so the top edge stays put while the window
        // collapses or expands.
        var top = placement.Anchor is Anchor.TopLeft or Anchor.TopRight
            ? work.Top + offsetY
            : work.Bottom - offsetY - height;

        return Clamp(new PixelRect(left, top, width, shown), work);
    }

    /// <summary>A placement for a window dropped at <paramref name="window"/>.</summary>
    public static Placement FromPixels(PixelRect window, MonitorArea monitor)
    {
        // The anchor is chosen by which half of the work area holds the window's center, and the
        // offset is measured to that corner's edges. This keeps the window near its corner when
        // resolution changes.
        var work = monitor.Work;
        var horizontalCenter = window.Left + window.Width / 2.0;
        var verticalCenter = window.Top + window.Height / 2.0;
        // Ties at the exact center go to the left and top corners.
        var nearLeft = horizontalCenter <= work.Left + work.Width / 2.0;
        var nearTop = verticalCenter <= work.Top + work.Height / 2.0;

        return new Placement
        {
            Monitor = monitor.Id,
            Anchor = (nearLeft, nearTop) switch
            {
                (true, true) => Anchor.TopLeft,
                (false, true) => Anchor.TopRight,
                (true, false) => Anchor.BottomLeft,
                _ => Anchor.BottomRight,
            },
            X = Math.Round((nearLeft ? window.Left - work.Left : work.Right - window.Right) / monitor.Scale, 1),
            Y = Math.Round((nearTop ? window.Top - work.Top : work.Bottom - window.Bottom) / monitor.Scale, 1),
        };
    }

    /// <summary>Keeps the whole rectangle inside the work area.</summary>
    public static PixelRect Clamp(PixelRect rect, PixelRect work) => rect with
    {
        Left = Math.Clamp(rect.Left, work.Left, Math.Max(work.Left, work.Right - rect.Width)),
        Top = Math.Clamp(rect.Top, work.Top, Math.Max(work.Top, work.Bottom - rect.Height)),
    };

    /// <summary>Snaps a dragged rectangle's origin to the grid.</summary>
    public static PixelRect SnapMove(PixelRect proposed, PixelRect work, int cell) => proposed with
    {
        Left = Snap(proposed.Left, work.Left, cell),
        Top = Snap(proposed.Top, work.Top, cell),
    };

    /// <summary>Snaps the edges being dragged on an eight-way resize.</summary>
    /// <param name="proposed">The rectangle the grip asked for.</param>
    /// <param name="current">The rectangle at drag start.</param>
    /// <param name="work">The work area.</param>
    /// <param name="cell">Grid cell in pixels.</param>
    public static PixelRect SnapResize(PixelRect proposed, PixelRect current, PixelRect work, int cell)
    {
        // Only edges that moved since drag start are snapped, so a corner grip leaves the opposite
        // edges alone.
        var left = proposed.Left != current.Left ? Snap(proposed.Left, work.Left, cell) : proposed.Left;
        var top = proposed.Top != current.Top ? Snap(proposed.Top, work.Top, cell) : proposed.Top;
        // Right and bottom snap against the left and top origins, so every edge lands on the same
        // grid as SnapMove.
        var right = proposed.Right != current.Right ? Snap(proposed.Right, work.Left, cell) : proposed.Right;
        var bottom = proposed.Bottom != current.Bottom ? Snap(proposed.Bottom, work.Top, cell) : proposed.Bottom;

        // If snapping shrinks either side below one cell, the unsnapped rectangle is returned
        // instead.
        return right - left < cell || bottom - top < cell
            ? proposed
            : new PixelRect(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// Rounds to the nearest grid line from the origin, with halves away from it: with cell 20 and
    /// origin 0, 30 becomes 40 and -30 becomes -40.
    /// </summary>
    private static int Snap(int value, int origin, int cell) =>
        origin + (int)Math.Round((value - origin) / (double)cell, MidpointRounding.AwayFromZero) * cell;

    private static int Round(double value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);
}
