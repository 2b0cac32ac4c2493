using System.Globalization;

namespace DesktopLinks.Core.Layout;

/// <summary>A colour as the config stores it: "#AARRGGBB", or "#RRGGBB" for an opaque one.</summary>
public readonly record struct Argb(byte A, byte R, byte G, byte B)
{
    /// <summary>Reads "#RRGGBB" (alpha FF) or "#AARRGGBB"; anything else is refused.</summary>
    public static bool TryParse(string? text, out Argb color)
    {
        color = default;
        if (text is not { Length: 7 or 9 } || text[0] != '#' || !text.Skip(1).All(char.IsAsciiHexDigit))
            return false;

        var bytes = Convert.FromHexString(text.AsSpan(1));
        color = bytes.Length == 3
            ? new Argb(255, bytes[0], bytes[1], bytes[2])
            : new Argb(bytes[0], bytes[1], bytes[2], bytes[3]);
        return true;
    }

    /// <summary>"#AARRGGBB", upper case.</summary>
    public string ToHex() => string.Create(CultureInfo.InvariantCulture, $"#{A:X2}{R:X2}{G:X2}{B:X2}");

    /// <summary>"#RRGGBB", upper case; the alpha is left out.</summary>
    public string ToRgbHex() => string.Create(CultureInfo.InvariantCulture, $"#{R:X2}{G:X2}{B:X2}");
}
