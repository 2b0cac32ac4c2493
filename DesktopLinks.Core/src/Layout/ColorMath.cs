namespace DesktopLinks.Core.Layout;

/// <summary>RGB and HSV, for the colour sliders of the appearance editor.</summary>
public static class ColorMath
{
    /// <summary>Hue in degrees (0 to under 360), saturation and value from 0 to 1. A grey has hue 0.</summary>
    public static (double Hue, double Saturation, double Value) ToHsv(byte r, byte g, byte b)
    {
        double red = r / 255.0, green = g / 255.0, blue = b / 255.0;
        var max = Math.Max(red, Math.Max(green, blue));
        var delta = max - Math.Min(red, Math.Min(green, blue));

        var hue = delta == 0 ? 0
            : max == red ? 60 * ((green - blue) / delta)
            : max == green ? 60 * ((blue - red) / delta + 2)
            : 60 * ((red - green) / delta + 4);
        // Red with some blue gives a negative angle: -30 becomes 330.
        if (hue < 0) hue += 360;

        return (hue, max == 0 ? 0 : delta / max, max);
    }

    /// <summary>The reverse of <see cref="ToHsv"/>; 360 degrees is red again, and out-of-range inputs are clamped.</summary>
    public static (byte R, byte G, byte B) FromHsv(double hue, double saturation, double value)
    {
        hue = (hue % 360 + 360) % 360;
        saturation = Math.Clamp(saturation, 0, 1);
        value = Math.Clamp(value, 0, 1);

        var chroma = value * saturation;
        var x = chroma * (1 - Math.Abs(hue / 60 % 2 - 1));
        var (red, green, blue) = (int)(hue / 60) switch
        {
            0 => (chroma, x, 0.0),
            1 => (x, chroma, 0.0),
            2 => (0.0, chroma, x),
            3 => (0.0, x, chroma),
            4 => (x, 0.0, chroma),
            _ => (chroma, 0.0, x),
        };
        var m = value - chroma;
        return (Byte(red + m), Byte(green + m), Byte(blue + m));
    }

    private static byte Byte(double channel) => (byte)Math.Round(channel * 255, MidpointRounding.AwayFromZero);
}
