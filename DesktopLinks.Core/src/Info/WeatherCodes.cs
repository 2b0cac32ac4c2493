/*
 * Turns a numeric weather code into a card symbol and a German caption in one switch. Several
 * codes can share a symbol, and Sleet and Thunder each cover two groups. The day flag changes only
 * the wording for clear skies.
 */
namespace DesktopLinks.Core.Info;

/// <summary>The symbol a weather card shows.</summary>
public enum WeatherSymbol
{
    Clear,
    MostlyClear,
    PartlyCloudy,
    Overcast,
    Fog,
    Drizzle,
    Rain,
    /// <summary>
    /// Shared by freezing drizzle (56, 57) and freezing rain (66, 67); only the caption tells them
    /// apart.
    /// </summary>
    Sleet,
    Snow,
    Showers,
    SnowShowers,
    Thunder
}

/// <summary>WMO weather codes (https://open-meteo.com/en/docs) folded into symbol and German text.</summary>
public static class WeatherCodes
{
    /// <summary>
    /// isDay is read only for codes 0 and 1, so Describe(0, false) gives (Clear, "Klar") and
    /// Describe(3, false) still gives "Bedeckt".
    /// </summary>
    public static (WeatherSymbol Symbol, string Description) Describe(int code, bool isDay = true)
    {
        // The discard arm catches every unlisted code, such as 4 or -1, and returns (Overcast,
        // "Bewölkt"), so no input throws.
        return code switch
        {
            0 => (WeatherSymbol.Clear, isDay ? "Sonnig" : "Klar"),
            1 => (WeatherSymbol.MostlyClear, isDay ? "Ziemlich sonnig" : "Meist klar"),
            2 => (WeatherSymbol.PartlyCloudy, "Wechselnd bewölkt"),
            3 => (WeatherSymbol.Overcast, "Bedeckt"),
            45 or 48 => (WeatherSymbol.Fog, "Nebel"),
            51 or 53 or 55 => (WeatherSymbol.Drizzle, "Nieselregen"),
            56 or 57 => (WeatherSymbol.Sleet, "Gefrierender Nieselregen"),
            61 => (WeatherSymbol.Rain, "Schwacher Regen"),
            63 => (WeatherSymbol.Rain, "Regen"),
            65 => (WeatherSymbol.Rain, "Starker Regen"),
            66 or 67 => (WeatherSymbol.Sleet, "Gefrierender Regen"),
            71 => (WeatherSymbol.Snow, "Schwacher Schneefall"),
            73 => (WeatherSymbol.Snow, "Schneefall"),
            75 => (WeatherSymbol.Snow, "Starker Schneefall"),
            77 => (WeatherSymbol.Snow, "Schneegriesel"),
            80 or 81 => (WeatherSymbol.Showers, "Regenschauer"),
            82 => (WeatherSymbol.Showers, "Starke Regenschauer"),
            85 or 86 => (WeatherSymbol.SnowShowers, "Schneeschauer"),
            95 => (WeatherSymbol.Thunder, "Gewitter"),
            96 or 99 => (WeatherSymbol.Thunder, "Gewitter mit Hagel"),
            _ => (WeatherSymbol.Overcast, "Bewölkt")
        };
    }
}
