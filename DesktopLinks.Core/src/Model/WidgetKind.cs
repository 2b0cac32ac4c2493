namespace DesktopLinks.Core.Model;

/// <summary>The kind of a desktop widget.</summary>
public enum WidgetKind
{
    /// <summary>
    /// Reordering changes member numbers, so append new kinds last.
    /// </summary>
    Links,
    Clock,
    Calendar,
    Weather
}
