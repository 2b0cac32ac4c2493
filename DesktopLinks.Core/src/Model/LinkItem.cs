namespace DesktopLinks.Core.Model;

/// <summary>One entry of a link list.</summary>
public sealed class LinkItem
{
    public LinkKind Kind { get; set; }
    public string Name { get; set; } = "";

    /// <summary>Full path, address, or for a ShortcutFile the copy's path relative to the data folder.</summary>
    public string Target { get; set; } = "";

    /// <summary>A BadgeCatalog key; null for none.</summary>
    public string? Badge { get; set; }
}
