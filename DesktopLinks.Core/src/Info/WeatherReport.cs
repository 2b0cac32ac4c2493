namespace DesktopLinks.Core.Info;

/// <summary>What Open-Meteo says about a place.</summary>
/// <param name="Fetched">When the response was read.</param>
/// <param name="Temperature">Current temperature at 2 m, in the requested unit.</param>
/// <param name="Code">WMO weather code for the current conditions.</param>
/// <param name="IsDay">Whether it is day at the place right now.</param>
/// <param name="Days">The daily forecast, today first.</param>
public sealed record WeatherReport(
    DateTime Fetched,
    double Temperature,
    int Code,
    bool IsDay,
    IReadOnlyList<DailyForecast> Days);

/// <summary>One day of the forecast.</summary>
/// <param name="Date">The day, in the place's timezone.</param>
/// <param name="Code">WMO weather code for the day.</param>
/// <param name="Max">High temperature.</param>
/// <param name="Min">Low temperature.</param>
public sealed record DailyForecast(DateOnly Date, int Code, double Max, double Min);

/// <summary>A city Open-Meteo resolved, and the only thing a widget asks for.</summary>
/// <param name="Name">"Kyiv".</param>
/// <param name="Region">"Kyiv, Ukraine" — whatever the API returned.</param>
/// <param name="Latitude">The coordinate the API matched.</param>
/// <param name="Longitude">Ditto.</param>
public sealed record WeatherPlace(string Name, string? Region, double Latitude, double Longitude)
{
    /// <summary>"Kyiv, Ukraine", or just "Kyiv".</summary>
    public override string ToString() => Region is null ? Name : $"{Name}, {Region}";
}
