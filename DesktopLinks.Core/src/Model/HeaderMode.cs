namespace DesktopLinks.Core.Model;

/// <summary>How much header a widget shows: the full header or a minimal one.</summary>
public enum HeaderMode
{
    /// <summary>
    /// Full has value 0, so it is default(HeaderMode).
    /// </summary>
    Full,

    Minimal
}
