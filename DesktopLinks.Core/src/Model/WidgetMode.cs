namespace DesktopLinks.Core.Model;

/// <summary>How a widget is presented: normal or fullscreen.</summary>
public enum WidgetMode
{
    /// <summary>
    /// Normal has value 0, so it is default(WidgetMode).
    /// </summary>
    Normal,
    Fullscreen
}
