using DesktopLinks.Core.Layout;

namespace DesktopLinks.Core.Model;

/// <summary>One widget as the config stores it.</summary>
public sealed class WidgetNode
{
    public WidgetKind Kind { get; set; }
    public HeaderMode Header { get; set; }
    public string Title { get; set; } = "";

    /// <summary>Width in DIP.</summary>
    public double Width { get; set; }

    /// <summary>Expanded height in DIP; a collapsed widget keeps it.</summary>
    public double Height { get; set; }

    public Placement Placement { get; set; } = new();
    public Appearance Appearance { get; set; } = new();
    public List<LinkItem> Items { get; set; } = [];

    /// <summary>The widget's own symbol, a BadgeCatalog key; null for none.</summary>
    public string? Icon { get; set; }

    /// <summary>The folder whose content the widget shows instead of its items; null for a link list.</summary>
    public string? Folder { get; set; }

    /// <summary>Badges of the folder's entries: file name to badge key.</summary>
    public Dictionary<string, string>? FolderBadges { get; set; }

    public WidgetMode Mode { get; set; }
    public bool Collapsed { get; set; }

    /// <summary>Null until a clock first needs them; likewise Calendar and Weather.</summary>
    public ClockSettings? Clock { get; set; }
    public CalendarSettings? Calendar { get; set; }
    public WeatherSettings? Weather { get; set; }

    /// <summary>The placement kept for each monitor arrangement (LayoutProfiles).</summary>
    public Dictionary<string, Placement>? Layouts { get; set; }
}
