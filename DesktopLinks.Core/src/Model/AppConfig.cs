namespace DesktopLinks.Core.Model;

/// <summary>Everything config.json holds.</summary>
public sealed class AppConfig
{
    /// <summary>The format this build writes; a file with a higher Version belongs to a newer build.</summary>
    public const int CurrentVersion = 1;

    public int Version { get; set; } = CurrentVersion;

    /// <summary>Front-most first.</summary>
    public List<WidgetNode> Widgets { get; set; } = [];

    public AppSettings Settings { get; set; } = new();
}

/// <summary>Program-wide settings.</summary>
public sealed class AppSettings
{
    public bool SingleClickLaunch { get; set; }

    /// <summary>What new widgets start with; null for the built-in default.</summary>
    public Appearance? DefaultAppearance { get; set; }
}
