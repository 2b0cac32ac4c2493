using System.Text.Json.Serialization;

namespace DesktopLinks.Core.Model;

/// <summary>What a clock widget shows.</summary>
public sealed class ClockSettings
{
    public ClockFace Face { get; set; }
    public bool Seconds { get; set; }
    public bool Date { get; set; }

    /// <summary>Null follows Windows.</summary>
    public bool? Hour12 { get; set; }

    /// <summary>A system time zone id; null is this computer's time.</summary>
    public string? TimeZone { get; set; }
}

/// <summary>What a calendar widget shows.</summary>
public sealed class CalendarSettings
{
    public bool WeekNumbers { get; set; }
}

/// <summary>The place a weather widget reports on.</summary>
public sealed class WeatherSettings
{
    /// <summary>"" while none is chosen.</summary>
    public string Place { get; set; } = "";
    public string? Region { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public TemperatureUnit Unit { get; set; }

    [JsonIgnore]
    public bool HasPlace => Place.Length > 0;
}
