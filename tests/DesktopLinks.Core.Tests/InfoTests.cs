/*
 * Checks the pure helpers behind the weather, clock and calendar widgets. OpenMeteo parses
 * forecast and place-search JSON into records, round-trips reports through its cache text and
 * builds request URLs. WeatherCodes maps a numeric code to a symbol and German text.
 * ForecastLayout, ClockMath and CalendarMath turn available room, a time of day and a month into
 * day counts, hand angles, waits and week rows. No test here makes a network request.
 */
using System.Globalization;
using System.Text.Json;
using DesktopLinks.Core.Info;
using DesktopLinks.Core.Model;

namespace DesktopLinks.Core.Tests;

public sealed class InfoTests
{
    /// <summary>
    /// Three daily entries, the middle one with a null weather code; is_day 0 marks the current
    /// reading as night.
    /// </summary>
    private const string Forecast = """
        {"current":{"temperature_2m":3.4,"weather_code":61,"is_day":0},
         "daily":{"time":["2026-12-14","2026-12-15","2026-12-16"],"weather_code":[61,null,3],
                  "temperature_2m_max":[5.1,6.0,4.2],"temperature_2m_min":[-1.0,0.5,-2.3]}}
        """;

    [Fact]
    public void ForecastIsParsedAndCached()
    {
        var fetched = new DateTime(2026, 12, 14, 9, 30, 0);

        var report = OpenMeteo.ParseForecast(Forecast, fetched);

        // The fetch time comes from the argument, not from the JSON.
        Assert.Equal((fetched, 3.4, 61, false), (report.Fetched, report.Temperature, report.Code, report.IsDay));
        // The day without a code is skipped.
        Assert.Equal(new[] { new DailyForecast(new DateOnly(2026, 12, 14), 61, 5.1, -1.0), new DailyForecast(new DateOnly(2026, 12, 16), 3, 4.2, -2.3) }, report.Days);
        var cached = OpenMeteo.FromCache(OpenMeteo.ToCache(report));
        Assert.NotNull(cached);
        // Record equality would compare the Days collections by reference, so they are blanked
        // here and compared element by element on the next line.
        Assert.Equal(report with { Days = [] }, cached with { Days = [] });
        Assert.Equal(report.Days, cached.Days);
    }

    /// <summary>
    /// Not JSON, missing sections, a time array longer than the other daily arrays, and a date not
    /// in ISO form all end in a JsonException or a subtype, which ThrowsAny accepts.
    /// </summary>
    [Theory]
    [InlineData("kein JSON")]
    [InlineData("{}")]
    [InlineData("""{"current":{"temperature_2m":1,"weather_code":0,"is_day":1},"daily":{"time":["2026-12-14"],"weather_code":[],"temperature_2m_max":[],"temperature_2m_min":[]}}""")]
    [InlineData("""{"current":{"temperature_2m":1,"weather_code":0,"is_day":1},"daily":{"time":["14.12.2026"],"weather_code":[0],"temperature_2m_max":[1],"temperature_2m_min":[0]}}""")]
    public void MalformedForecastThrowsJsonException(string json) =>
        Assert.ThrowsAny<JsonException>(() => OpenMeteo.ParseForecast(json, DateTime.Now));

    [Fact]
    public void PlacesAreParsedWithTheirArea()
    {
        var places = OpenMeteo.ParsePlaces("""
            {"results":[{"name":"Berlin","latitude":52.52437,"longitude":13.41053,"admin1":"Land Berlin","country":"Deutschland"},
                        {"name":"Nirgendwo","latitude":1,"longitude":2,"admin1":null}]}
            """);

        // Coordinates are rounded to four decimals (52.52437 becomes 52.5244), the region joins
        // admin1 and country with a comma, and a place with neither gets a null region.
        Assert.Equal(new[] { new WeatherPlace("Berlin", "Land Berlin, Deutschland", 52.5244, 13.4105), new WeatherPlace("Nirgendwo", null, 1, 2) }, places);
        Assert.Equal("Berlin, Land Berlin, Deutschland", places[0].ToString());
        // A missing results array gives an empty list, but a result without a name is rejected.
        Assert.Empty(OpenMeteo.ParsePlaces("{}"));
        Assert.Throws<JsonException>(() => OpenMeteo.ParsePlaces("""{"results":[{"latitude":1,"longitude":2}]}"""));
    }

    /// <summary>
    /// A literal null, a cache object lacking the current reading, and cut-off JSON all give null
    /// instead of throwing.
    /// </summary>
    [Theory]
    [InlineData("null")]
    [InlineData("""{"Fetched":"2026-12-14T09:30:00","Days":[]}""")]
    [InlineData("{")]
    public void ForeignCacheFilesAreNoCache(string json) => Assert.Null(OpenMeteo.FromCache(json));

    [Fact]
    public void UrlsKeepTheDecimalPointUnderAGermanCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // German culture writes decimal commas, which would corrupt the query string unless the
        // URL is formatted independently of the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var fahrenheit = OpenMeteo.ForecastUrl(52.520008, 13.404954, TemperatureUnit.Fahrenheit, 5);
            // Coordinates go out with at most three decimals, so 52.520008 becomes 52.52 and
            // 13.404954 becomes 13.405.
            Assert.Contains("latitude=52.52&longitude=13.405&", fahrenheit);
            Assert.EndsWith("&forecast_days=5&temperature_unit=fahrenheit", fahrenheit);
            // Celsius adds no unit parameter at all.
            Assert.DoesNotContain("temperature_unit", OpenMeteo.ForecastUrl(-33.86, 151.2, TemperatureUnit.Celsius));
            // The search term is trimmed and percent-encoded as UTF-8, so the space becomes %20
            // and ö becomes %C3%B6.
            Assert.Equal("https://geocoding-api.open-meteo.com/v1/search?name=Bad%20T%C3%B6lz&count=8&language=de&format=json", OpenMeteo.SearchUrl(" Bad Tölz "));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void WeatherCodesFoldIntoSymbolAndText()
    {
        Assert.Equal((WeatherSymbol.Clear, "Sonnig"), WeatherCodes.Describe(0));
        // Day and night change only the text for code 0; the symbol stays Clear.
        Assert.Equal((WeatherSymbol.Clear, "Klar"), WeatherCodes.Describe(0, isDay: false));
        Assert.Equal((WeatherSymbol.Thunder, "Gewitter mit Hagel"), WeatherCodes.Describe(99, isDay: false));
        Assert.Equal((WeatherSymbol.Overcast, "Bewölkt"), WeatherCodes.Describe(42));
    }

    [Fact]
    public void ForecastDaysFitTheRoom()
    {
        // The count is limited by the room per day, by the requested number of days and by
        // MaxDays, and negative room gives 0.
        Assert.Equal(3, ForecastLayout.Days(200, ForecastLayout.ColumnWidth, 10));
        Assert.Equal(5, ForecastLayout.Days(1000, ForecastLayout.ColumnWidth, 5));
        Assert.Equal(ForecastLayout.MaxDays, ForecastLayout.Days(1000, ForecastLayout.RowHeight, 16));
        Assert.Equal(0, ForecastLayout.Days(-20, ForecastLayout.RowHeight, 5));
    }

    [Fact]
    public void ClockHandsAndTicks()
    {
        // At 15:30 the hour hand stands at 3 × 30 + 30 × 0.5 = 105 degrees and the minute hand at
        // 30 × 6 = 180.
        Assert.Equal((105.0, 180.0, 0.0), ClockMath.HandAngles(new TimeOnly(15, 30), false));
        // With seconds, the minute hand also moves 0.1 degree per second (90 + 3 = 93), while the
        // hour hand stays at 300 + 7.5 = 307.5 and ignores the seconds.
        Assert.Equal((307.5, 93.0, 180.0), ClockMath.HandAngles(new TimeOnly(10, 15, 30), true));
        Assert.Equal(90.0, ClockMath.HandAngles(new TimeOnly(10, 15, 30), false).Minute);
        var now = new DateTime(2026, 12, 14, 12, 0, 40, 250);
        // From 12:00:40.250 the next minute is 19.750 s away and the next second 0.750 s; both
        // expected waits are 15 ms longer, so the tick lands just after the boundary.
        Assert.Equal(TimeSpan.FromMilliseconds(19_765), ClockMath.UntilNextTick(now, seconds: false));
        Assert.Equal(TimeSpan.FromMilliseconds(765), ClockMath.UntilNextTick(now, seconds: true));
    }

    [Fact]
    public void MonthGridStartsOnTheFirstDayOfWeek()
    {
        // 1 March 2025 is a Saturday, so a Monday-first grid opens on Monday 24 February and runs
        // 42 consecutive days in six rows, ISO weeks 9 to 14.
        var march = CalendarMath.Month(2025, 3, DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek);

        Assert.Equal(CalendarMath.WeeksShown, march.Count);
        Assert.Equal(new DateOnly(2025, 2, 24), march[0].Days[0]);
        Assert.Equal(new[] { 9, 10, 11, 12, 13, 14 }, march.Select(week => week.Number));
        Assert.All(march.SelectMany(week => week.Days).Zip(Enumerable.Range(0, 42)), pair => Assert.Equal(new DateOnly(2025, 2, 24).AddDays(pair.Second), pair.First));
        // With Sunday as the first day, the grid starts one day earlier, on 23 February.
        Assert.Equal(new DateOnly(2025, 2, 23), CalendarMath.Month(2025, 3, DayOfWeek.Sunday, CalendarWeekRule.FirstDay)[0].Days[0]);
    }

    [Fact]
    public void WeekAcrossNewYearTakesTheOldYearsNumber()
    {
        // 1 January 2027 is a Friday; its row starts on Monday 28 December 2026, ISO week 53.
        Assert.Equal(53, CalendarMath.Month(2027, 1, DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek)[0].Number);
        // Under FirstDay with Sunday, the row of 27 December 2026 is week 53 of 2026 as well.
        Assert.Equal(53, CalendarMath.WeekNumber(new DateOnly(2026, 12, 27), DayOfWeek.Sunday, CalendarWeekRule.FirstDay));
        // WeekDays rotates the seven days so the list starts at the given day.
        Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday },
            CalendarMath.WeekDays(DayOfWeek.Monday));
    }
}
