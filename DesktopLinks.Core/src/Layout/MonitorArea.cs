namespace DesktopLinks.Core.Layout;

/// <summary>A monitor as the layout math sees it.</summary>
/// <param name="Id">Stable identity: the device path, else the device name.</param>
/// <param name="Work">The work area, without the taskbar, in device pixels.</param>
/// <param name="Scale">DPI over 96, so 144 DPI gives 1.5.</param>
/// <param name="Primary">Whether this is the primary monitor.</param>
public sealed record MonitorArea(string Id, PixelRect Work, double Scale, bool Primary)
{
    /// <summary>The whole monitor, taskbar included; names the arrangement in <see cref="LayoutProfiles.Key"/>.</summary>
    public PixelRect Bounds { get; init; }
}
