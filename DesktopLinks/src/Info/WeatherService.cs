using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using DesktopLinks.Core.Info;
using DesktopLinks.Core.Model;

namespace DesktopLinks.Info;

/// <summary>
/// Holt vorhergesagtes Wetter vom kostenlosen Open-Meteo. Ohne Schlüssel und Konto; die
/// Ortsangabe geht an den Anbieter. Berichte bleiben je Ort und Einheit getrennt, die letzte
/// Angabe liegt zusätzlich auf Platte. Zwei Sichten, die denselben Ort wollen, teilen sich
/// einen Abruf.
/// </summary>
internal sealed class WeatherService(string dataDirectory)
{
    /// <summary>
    /// Vorgesehener Abstand zwischen zwei Abrufen eines Berichts.
    /// </summary>
    public static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Eine Minute lang gilt ein Bericht als frisch; jeder Umblick in dieser Zeit bekommt die
    /// Antwort ohne neuen Abruf.
    /// </summary>
    private static readonly TimeSpan Fresh = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Disk cache lives in its own subfolder, one JSON file per key.
    /// </summary>
    private readonly string _cacheDirectory = Path.Combine(dataDirectory, "weather");
    private readonly Dictionary<string, WeatherReport> _reports = new();
    /// <summary>
    /// Fetches still running, by key; shared so concurrent requests for one place make a single
    /// call.
    /// </summary>
    private readonly Dictionary<string, Task<WeatherReport?>> _running = new();
    private HttpClient? _http;
    /// <summary>
    /// Set after a failed fetch and cleared by the next success, so a run of failures logs only
    /// once.
    /// </summary>
    private bool _failing;

    private HttpClient Http
    {
        get
        {
            if (_http is null)
            {
                // A single client is reused for all requests and created only on first use.
                _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var version = typeof(WeatherService).Assembly.GetName().Version?.ToString(3) ?? "1";
                _http.DefaultRequestHeaders.UserAgent.ParseAdd("DesktopLinks/" + version);
            }
            return _http;
        }
    }

    /// <summary>
    /// Coordinates are rounded and printed with invariant culture, so nearby inputs and any locale
    /// give the same key, for example "52.5200_13.4050_" followed by the unit.
    /// </summary>
    private static string Key(WeatherSettings settings) =>
        string.Create(CultureInfo.InvariantCulture,
            $"{OpenMeteo.Round(settings.Latitude):0.0000}_{OpenMeteo.Round(settings.Longitude):0.0000}_{settings.Unit}");

    /// <summary>
    /// Liegt der für diesen Ort und diese Einheit gemerkte Bericht schon vor, geht er ohne
    /// Wartezeit heraus; der Plattenzwischenspeicher kommt erst im zweiten Schritt dazu.
    /// </summary>
    /// <param name="settings">Abfragender Ort und Temperatureinheit.</param>
    /// <returns>Gemerkter Bericht, oder <c>null</c>, wenn es noch keinen gibt.</returns>
    public WeatherReport? Cached(WeatherSettings settings)
    {
        var key = Key(settings);
        if (_reports.TryGetValue(key, out var report))
            return report;

        // Die letzte Angabe liegt auf Platte – wer den Ort kurz zuvor schon einmal
        // abgefragt hat, sieht Vorschau und Schilder sofort wieder, noch vor der Neuabfrage.
        var path = Path.Combine(_cacheDirectory, key + ".json");
        try
        {
            // A cache file that cannot be parsed counts as absent; a valid one is kept in memory
            // so later lookups skip the disk.
            if (File.Exists(path) && OpenMeteo.FromCache(File.ReadAllText(path)) is { } disk)
                return _reports[key] = disk;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Write($"Wetter: Zwischenspeicher nicht lesbar: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Die Wetterwarte befragen, sofern der bisherige Bericht veraltet ist. Teilt sich je Ort
    /// und Einheit einen Abruf und wartet nie: die Anzeige bleibt bedienbar, Netzfehler kommen
    /// als leeres Ergebnis zurück und werden nur beim ersten in Folge protokolliert.
    /// </summary>
    /// <param name="settings">Abfragender Ort und Temperatureinheit.</param>
    /// <returns>Frischer oder vorhandener Bericht; <c>null</c> bei Netzfehler.</returns>
    public Task<WeatherReport?> RefreshAsync(WeatherSettings settings)
    {
        var key = Key(settings);

        // Lief schon einer, den dieser Besuch gar nicht gesehen hat (Umblick gleich nach dem
        // Start), ist das sein Ergebnis – nicht gleich noch einer hinterher.
        if (_running.TryGetValue(key, out var inFlight))
            return inFlight;
        // A report younger than one minute is returned directly; an older one triggers a new fetch
        // while callers keep the cached value shown.
        if (_reports.TryGetValue(key, out var report) && DateTime.Now - report.Fetched < Fresh)
            return Task.FromResult<WeatherReport?>(report);

        // Nicht `async`: der Task wird sofort eingetragen, damit weitere Anfragen für denselben Ort ihn teilen.
        var task = FetchAsync(key, OpenMeteo.ForecastUrl(settings.Latitude, settings.Longitude, settings.Unit, ForecastLayout.MaxDays));
        // Recorded before any await can finish, since FetchAsync runs synchronously up to its
        // first await.
        _running[key] = task;
        return task;
    }

    private async Task<WeatherReport?> FetchAsync(string key, string url)
    {
        try
        {
            // The fetch time is taken after the response arrives and feeds the freshness check.
            var report = OpenMeteo.ParseForecast(await Http.GetStringAsync(url), DateTime.Now);
            _reports[key] = report;
            Store(key, report);
            _failing = false;
            return report;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            // Fehler in Folge werden nur einmal protokolliert.
            if (!_failing)
                Log.Write($"Wetter: Abruf fehlgeschlagen: {ex.Message}");
            _failing = true;
            return null;
        }
        finally
        {
            // Removed on success and on failure alike, so a failed key can be retried on the next
            // call.
            _running.Remove(key);
        }
    }

    /// <summary>
    /// Legt den letzten Bericht auf Platte ab (<c>data/weather/&lt;Ort&gt;_&lt;Einheit&gt;.json</c>).
    /// Zugriffsfehler werden nur protokolliert.
    /// </summary>
    private void Store(string key, WeatherReport report)
    {
        try
        {
            Directory.CreateDirectory(_cacheDirectory);
            // Overwrites the previous file for this key; only the latest report is kept.
            File.WriteAllText(Path.Combine(_cacheDirectory, key + ".json"), OpenMeteo.ToCache(report));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Write($"Wetter: Zwischenspeicher nicht schreibbar: {ex.Message}");
        }
    }

    /// <summary>
    /// Treffer der Ortssuche; <c>null</c> bei Netz- oder Lesefehler.
    /// </summary>
    public async Task<IReadOnlyList<WeatherPlace>?> SearchAsync(string name)
    {
        try
        {
            // At most eight places are requested per search.
            return OpenMeteo.ParsePlaces(await Http.GetStringAsync(OpenMeteo.SearchUrl(name, 8)));
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            // Unlike forecasts, every failed search is logged.
            Log.Write($"Wetter: Ortssuche fehlgeschlagen: {ex.Message}");
            return null;
        }
    }
}
