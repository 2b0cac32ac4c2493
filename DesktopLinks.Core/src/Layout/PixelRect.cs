namespace DesktopLinks.Core.Layout;

/// <summary>A rectangle in device pixels, as Win32 reports windows and monitors.</summary>
public readonly record struct PixelRect(int Left, int Top, int Width, int Height)
{
    public int Right => Left + Width;
    public int Bottom => Top + Height;
}
