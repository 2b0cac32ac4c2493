namespace DesktopLinks.Core.Model;

/// <summary>How a widget looks. Colours are "#AARRGGBB" or "#RRGGBB".</summary>
public sealed class Appearance
{
    /// <summary>The first preset, "Nachtblau".</summary>
    public string Background { get; set; } = "#99203050";
    public string Foreground { get; set; } = "#FFFFFFFF";

    /// <summary>Null follows Foreground.</summary>
    public string? TitleForeground { get; set; }

    /// <summary>Edge of a tile's icon in DIP.</summary>
    public int IconSize { get; set; } = 48;
    public bool Blur { get; set; }

    /// <summary>Null is the default amber.</summary>
    public string? Accent { get; set; }

    public Appearance Clone() => (Appearance)MemberwiseClone();
}
