/*
 * Enumerates display monitors as MonitorArea values that carry the work area, the full bounds, a
 * scale of horizontal DPI over 96, and the primary flag. Each monitor is identified by its device
 * path, or by its device name when the lookup fails or returns an empty ID. FromWindow matches a
 * window's monitor handle against a fresh enumeration and falls back to PlacementMath.Resolve with
 * an empty identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DesktopLinks.Core.Layout;

namespace DesktopLinks.Interop;

/// <summary>
/// Monitore mit Arbeitsbereich und Identität. Die Kennung ist der
/// Geräte-Pfad; fällt er leer, der Gerätename.
/// </summary>
internal static class MonitorService
{
    /// <summary>Alle Monitore mit ihrem Arbeitsbereich.</summary>
    public static IReadOnlyList<MonitorArea> All() =>
        new List<MonitorArea>(Enumerate().Select(m => m.Area));

    /// <summary>Der Monitor, den <c>MonitorFromWindow</c> für das Fenster liefert.</summary>
    public static MonitorArea FromWindow(nint hwnd)
    {
        var monitor = Native.MonitorFromWindow(hwnd, 2);
        var all = Enumerate();
        // A monitor that disappears between the two calls finds no match and reaches the Resolve
        // fallback.
        foreach (var (handle, area) in all)
            if (handle == monitor) return area;
        return PlacementMath.Resolve("", new List<MonitorArea>(all.Select(m => m.Area)));
    }

    private static List<(nint Handle, MonitorArea Area)> Enumerate()
    {
        var result = new List<(nint, MonitorArea)>();
        Native.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (hMonitor, _, _, _) =>
        {
            var info = new Native.MONITORINFOEX { cbSize = Marshal.SizeOf<Native.MONITORINFOEX>() };
            // A monitor whose info can't be read is skipped; returning true keeps the enumeration
            // going.
            if (!Native.GetMonitorInfo(hMonitor, ref info)) return true;

            Native.GetDpiForMonitor(hMonitor, 0, out var dpiX, out _);

            var device = new Native.DISPLAY_DEVICE { cb = Marshal.SizeOf<Native.DISPLAY_DEVICE>() };
            var identity = Native.EnumDisplayDevices(info.szDevice, 0, ref device, 1)
                           && device.DeviceID.Length > 0
                ? device.DeviceID
                : info.szDevice;

            // Rectangle edges become origin and size: a work area of 0,0,1920,1040 gives
            // PixelRect(0, 0, 1920, 1040), and 144 DPI gives a scale of 1.5.
            var w = info.rcWork;
            var b = info.rcMonitor;
            var area = new MonitorArea(identity,
                new PixelRect(w.Left, w.Top, w.Right - w.Left, w.Bottom - w.Top),
                dpiX / 96.0, (info.dwFlags & Native.MONITORINFOF_PRIMARY) != 0)
            {
                Bounds = new PixelRect(b.Left, b.Top, b.Right - b.Left, b.Bottom - b.Top),
            };
            result.Add((hMonitor, area));
            return true;
        }, IntPtr.Zero);
        return result;
    }
}
