namespace DesktopLinks.Core.Model;

/// <summary>The unit a weather widget reports temperatures in.</summary>
public enum TemperatureUnit
{
    /// <summary>
    /// Celsius adds no unit parameter to forecast requests; Fahrenheit does.
    /// </summary>
    Celsius,

    Fahrenheit
}
