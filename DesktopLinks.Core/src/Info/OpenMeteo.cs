using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using DesktopLinks.Core.Model;

namespace DesktopLinks.Core.Info;

/// <summary>
/// Everything the weather widget needs from Open-Meteo (https://open-meteo.com), a free, key-less
/// weather service: URLs plus folding the service's answers into a <see cref="WeatherReport"/> and
/// <see cref="WeatherPlace"/> values. Kept free of HTTP and disk access so it is testable.
/// </summary>
public static class OpenMeteo
{
    /// <summary>
    /// Cached reports are written and read with camelCase names. Changing this policy leaves older
    /// cache files without a readable "days", so FromCache rejects them.
    /// </summary>
    private static readonly JsonSerializerOptions CacheOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public const string Name = "Open-Meteo";
    public const string Website = "https://open-meteo.com/";

    /// <summary>
    /// Four decimals is about 11 m of latitude, e.g. 52.520008 becomes 52.52. A searched place and
    /// the forecast URL built from it therefore carry the same coordinates.
    /// </summary>
    public static double Round(double coordinate)
    {
        return Math.Round(coordinate, 4);
    }

    /// <summary>The forecast request for one coordinate; days is how many daily rows to ask for.</summary>
    public static string ForecastUrl(double latitude, double longitude, TemperatureUnit unit, int days = ForecastLayout.MaxDays)
    {
        // Invariant culture keeps the decimal point. Under a German culture 52.52 would become
        // "52,52" and break the query.
        var lat = Round(latitude).ToString(CultureInfo.InvariantCulture);
        var lon = Round(longitude).ToString(CultureInfo.InvariantCulture);
        // Celsius sends no unit parameter and leaves the service's default. Only Fahrenheit is
        // named.
        var u = unit == TemperatureUnit.Fahrenheit ? "&temperature_unit=fahrenheit" : "";
        return "https://api.open-meteo.com/v1/forecast?latitude=" + lat + "&longitude=" + lon
            + "&current=temperature_2m,weather_code,is_day&daily=weather_code,temperature_2m_max,temperature_2m_min"
            + "&timezone=auto&forecast_days=" + days + u;
    }

    /// <summary>The place-search request for a name; results come back in German when they exist.</summary>
    public static string SearchUrl(string name, int count = 8)
    {
        // The name is trimmed and then escaped, so " Bad Tölz " is sent as "Bad%20T%C3%B6lz".
        return "https://geocoding-api.open-meteo.com/v1/search?name=" + Uri.EscapeDataString(name.Trim())
            + "&count=" + count + "&language=de&format=json";
    }

    /// <summary>Folds a forecast answer into a report, stamped with when it was fetched. Throws JsonException on a malformed body.</summary>
    public static WeatherReport ParseForecast(string json, DateTime fetched)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            var current = root.GetProperty("current");
            var daily = root.GetProperty("daily");
            var times = daily.GetProperty("time");
            var codes = daily.GetProperty("weather_code");
            var maxima = daily.GetProperty("temperature_2m_max");
            var minima = daily.GetProperty("temperature_2m_min");

            var days = new List<DailyForecast>();
            // The "time" array sets the day count. If another daily array is shorter, indexing
            // throws IndexOutOfRangeException, which is rewrapped below.
            for (var i = 0; i < times.GetArrayLength(); i++)
            {
                // A day whose values are missing is skipped.
                if (codes[i].ValueKind != JsonValueKind.Number || maxima[i].ValueKind != JsonValueKind.Number || minima[i].ValueKind != JsonValueKind.Number)
                {
                    continue;
                }
                // A date not in yyyy-MM-dd form throws FormatException, which is also rewrapped.
                days.Add(new DailyForecast(
                    DateOnly.ParseExact(times[i].GetString()!, "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    codes[i].GetInt32(),
                    maxima[i].GetDouble(),
                    minima[i].GetDouble()));
            }

            return new WeatherReport(
                fetched,
                current.GetProperty("temperature_2m").GetDouble(),
                current.GetProperty("weather_code").GetInt32(),
                current.GetProperty("is_day").GetInt32() != 0,
                days);
        }
        catch (Exception exception) when (exception is KeyNotFoundException or InvalidOperationException or FormatException or IndexOutOfRangeException)
        {
            // Wrong shapes become JsonException, the same type Parse throws on bad syntax, so
            // callers catch only one type.
            throw new JsonException("Unerwartete Antwort des Wetterdienstes.", exception);
        }
    }

    /// <summary>Folds a place-search answer into the places it found, {} (no "results" at all) into none. Throws JsonException on a malformed body.</summary>
    public static IReadOnlyList<WeatherPlace> ParsePlaces(string json)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            if (!document.RootElement.TryGetProperty("results", out var results))
            {
                return [];
            }

            var places = new List<WeatherPlace>();
            foreach (var entry in results.EnumerateArray())
            {
                // The title under the name: state, then country, whichever the service has.
                var area = string.Join(", ", new[] { String(entry, "admin1"), String(entry, "country") }.Where(part => !string.IsNullOrEmpty(part)));
                places.Add(new WeatherPlace(
                    entry.GetProperty("name").GetString()!,
                    area.Length > 0 ? area : null,
                    Round(entry.GetProperty("latitude").GetDouble()),
                    Round(entry.GetProperty("longitude").GetDouble())));
            }

            return places;
        }
        catch (Exception exception) when (exception is KeyNotFoundException or InvalidOperationException)
        {
            throw new JsonException("Unerwartete Antwort der Ortssuche.", exception);
        }
    }

    /// <summary>A fetched forecast as the text kept between runs.</summary>
    public static string ToCache(WeatherReport report)
    {
        return JsonSerializer.Serialize(report, CacheOptions);
    }

    /// <summary>The report in a cache file, or null when the file is not one (damaged, or left by another version).</summary>
    public static WeatherReport? FromCache(string json)
    {
        try
        {
            var report = JsonSerializer.Deserialize<WeatherReport>(json, CacheOptions);
            // A file holding "null", or one written with other property names, leaves the report
            // or its Days null. Both are treated as not a cache.
            return report is { Days: not null } ? report : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns null when the property is missing or not a string, e.g. "admin1": null.
    /// </summary>
    internal static string? String(JsonElement entry, string name)
    {
        return entry.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }
}
