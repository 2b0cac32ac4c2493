using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopLinks.Core.Info;
using DesktopLinks.Core.Model;
using DesktopLinks.Info;

namespace DesktopLinks.ViewModels;

/// <summary>The weather widget: a symbol, the temperature, and up to five forecast days.</summary>
public partial class WeatherViewModel : ObservableObject, IDisposable
{
    /// <summary>A report older than this is shown as stale.</summary>
    static readonly TimeSpan Stale = TimeSpan.FromHours(6);

    readonly AppServices _services;
    readonly IDisposable _subscription;
    IReadOnlyList<WeatherDayViewModel> _days = [];
    WeatherReport? _report;
    bool _lastAttemptFailed;
    bool _refreshing;
    bool _disposed;
    DateTime _lastAttempt = DateTime.MinValue;
    /// <summary>
    /// -1 means no layout yet. It clamps to zero days shown and differs from any real count the
    /// first SetLayout passes.
    /// </summary>
    int _shown = -1;

    public ObservableCollection<WeatherDayViewModel> ShownDays { get; } = [];

    /// <summary>
    /// Rounds half away from zero, so 2.5 gives "3°" and -2.5 gives "-3°". Adding 0.0 turns the
    /// negative zero of -0.3 into "0°".
    /// </summary>
    internal static string Degrees(double value) => (Math.Round(value, MidpointRounding.AwayFromZero) + 0.0).ToString("0", CultureInfo.CurrentCulture) + "°";

    internal WeatherViewModel(WidgetViewModel widget, WeatherSettings settings, AppServices services)
    {
        Widget = widget;
        Settings = settings;
        _services = services;
        _subscription = services.Clock.Subscribe(OnTick, () => false);
        SettingsChanged();
    }

    public WidgetViewModel Widget { get; }
    public WeatherSettings Settings { get; }

    /// <summary>The place, for the widget to title itself with. Empty when none is chosen.</summary>
    public string Place => Settings.Place;

    [ObservableProperty] WeatherSymbol _symbol;
    [ObservableProperty] string _temperature = "";
    [ObservableProperty] string _description = "";
    [ObservableProperty] string _footer = "Open-Meteo";
    [ObservableProperty] bool _isStale;
    [ObservableProperty] string _message = "";

    /// <summary>True when there is a report to show.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowMessage))]
    bool _hasData;

    /// <summary>True when the widget is showing the message instead of the forecast.</summary>
    public bool ShowMessage => !HasData;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsTall))] bool _isWide = true;

    /// <summary>True when the current report is for daytime.</summary>
    [ObservableProperty] bool _isDay = true;

    /// <summary>True when the widget is laid out upright.</summary>
    public bool IsTall => !IsWide;

    /// <summary>The forecast days the report actually has.</summary>
    public int AvailableDays => _days.Count;

    /// <summary>Re-reads the place, shows its cached report and asks for a fresh one.</summary>
    public void SettingsChanged()
    {
        OnPropertyChanged(nameof(Place));
        // If a refresh is still running, Refresh returns at once. Its result is then dropped
        // because the place changed, and MinValue lets the next tick start one for the new place.
        _lastAttempt = DateTime.MinValue;
        _lastAttemptFailed = false;
        Show(Settings.HasPlace ? _services.Weather.Cached(Settings) : null);
        if (Settings.HasPlace)
            Refresh();
    }

    /// <summary>Called when the window is resized, decides how many days it shows.</summary>
    public void SetLayout(bool wide, int days)
    {
        IsWide = wide;
        if (days == _shown)
            return;
        _shown = days;
        FillShownDays();
    }

    void OnTick(DateTime now)
    {
        if (!Settings.HasPlace)
            return;
        // A refresh is due when there is no report or it is a full interval old, and also only if
        // no attempt was made within that interval. Failures are therefore retried at most once
        // per interval.
        if ((_report is null || now - _report.Fetched >= WeatherService.RefreshInterval)
            && now - _lastAttempt >= WeatherService.RefreshInterval)
        {
            Refresh();
            return;
        }
        UpdateStatus(now);
    }

    /// <summary>Asks the service for the place's report, lets the result in only if the location has not changed meanwhile.</summary>
    public async void Refresh()
    {
        if (_refreshing || !Settings.HasPlace)
            return; // Not while it is already loading, and not when there is nothing to ask about.
        _refreshing = true;
        // Set before awaiting, so OnTick waits a whole RefreshInterval before it tries again, even
        // after a failure.
        _lastAttempt = DateTime.Now;
        // With an old report on screen the loading message is not needed, since the report stays
        // visible.
        if (_report is null)
            Message = "Wetter wird geladen …";
        try
        {
            WeatherSettings wanted = Settings;
            // Values are copied before the await, since wanted is the same object as Settings and
            // may be edited while the report is on its way.
            double latitude = wanted.Latitude, longitude = wanted.Longitude;
            TemperatureUnit unit = wanted.Unit;
            WeatherReport? report = await _services.Weather.RefreshAsync(wanted);
            if (_disposed || latitude != wanted.Latitude || longitude != wanted.Longitude || unit != wanted.Unit)
                return; // The widget was switched off, or the place changed while the report was on its way.
            _lastAttemptFailed = report is null;
            if (report is not null)
                Show(report);
            else
                UpdateStatus(DateTime.Now); // Keeps the stale report on screen, says when.
        }
        finally
        {
            _refreshing = false;
        }
    }

    void Show(WeatherReport? report)
    {
        _report = report;
        HasData = report is not null;
        if (report is null)
        {
            _days = [];
            FillShownDays();
            UpdateStatus(DateTime.Now);
            return;
        }

        CultureInfo culture = CultureInfo.CurrentCulture;
        Temperature = Degrees(report.Temperature);
        (WeatherSymbol symbol, string text) = WeatherCodes.Describe(report.Code, report.IsDay);
        Symbol = symbol;
        Description = text;
        IsDay = report.IsDay;
        _days = [.. report.Days.Select(day =>
        {
            (WeatherSymbol daySymbol, string dayText) = WeatherCodes.Describe(day.Code, true);
            return new WeatherDayViewModel(DayNames.Short(day.Date.DayOfWeek, culture), daySymbol,
                Degrees(day.Max), Degrees(day.Min),
                $"{day.Date.ToString("D", culture)}: {dayText}, {Degrees(day.Max)} / {Degrees(day.Min)}");
        })];
        OnPropertyChanged(nameof(AvailableDays));
        FillShownDays();
        UpdateStatus(DateTime.Now);
    }

    void FillShownDays()
    {
        // The requested count is bounded by what the report has: asking for 7 with 5 available
        // shows 5, and a negative count shows none.
        int shownDays = Math.Clamp(_shown, 0, _days.Count);
        ShownDays.Clear();
        foreach (WeatherDayViewModel day in _days.Take(shownDays))
            ShownDays.Add(day);
    }

    /// <summary>Adapts the footer and the message to the state the report is in.</summary>
    void UpdateStatus(DateTime now)
    {
        if (!Settings.HasPlace)
        {
            Message = "Ort wählen …";
            return;
        }
        if (_report is null)
        {
            Message = _lastAttemptFailed ? "Wetterdienst nicht erreichbar" : "Wetter wird geladen …";
            return;
        }
        TimeSpan age = now - _report.Fetched;
        IsStale = age >= Stale;
        // Apart from failures, the time shows only once the report is five minutes past the
        // refresh interval. This keeps it hidden while a due refresh is still loading.
        bool showStand = _lastAttemptFailed || age >= WeatherService.RefreshInterval + TimeSpan.FromMinutes(5);
        // A report from today shows only its time, an older one its date and time.
        string stand = _report.Fetched.Date == now.Date
            ? _report.Fetched.ToString("t", CultureInfo.CurrentCulture)
            : _report.Fetched.ToString("g", CultureInfo.CurrentCulture);
        Footer = showStand ? $"Open-Meteo · Stand {stand}" : "Open-Meteo";
    }

    public void Dispose()
    {
        _disposed = true;
        _subscription.Dispose();
    }
}
