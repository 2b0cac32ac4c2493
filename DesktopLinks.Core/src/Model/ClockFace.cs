namespace DesktopLinks.Core.Model;

/// <summary>How a clock card draws the time: digits or a round analog face.</summary>
public enum ClockFace
{
    /// <summary>
    /// Digital has value 0, so it is default(ClockFace).
    /// </summary>
    Digital,
    Analog
}
