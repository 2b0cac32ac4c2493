/*
 * Drives a clock widget's view: it keeps hand angles for the analog face and time, seconds, AM/PM
 * and date strings for the digital face, all taken from one Now() reading inside Update. Update
 * runs in the constructor, on each callback of the clock service subscription and from
 * SettingsChanged. SettingsChanged also refreshes the face flags and asks the clock service to
 * reschedule. Dispose ends the subscription.
 */
using System.Globalization;

using CommunityToolkit.Mvvm.ComponentModel;

using DesktopLinks.Core.Info;
using DesktopLinks.Core.Model;

namespace DesktopLinks.ViewModels;

public partial class ClockViewModel : ObservableObject, IDisposable
{
    readonly AppServices _services;
    readonly IDisposable _subscription;

    [ObservableProperty]
    private double _hourAngle;

    [ObservableProperty]
    private double _minuteAngle;

    [ObservableProperty]
    private double _secondAngle;

    [ObservableProperty]
    private string _timeText = "";

    [ObservableProperty]
    private string _secondsText = "";

    [ObservableProperty]
    private string _amPm = "";

    [ObservableProperty]
    private string _dateText = "";

    internal ClockViewModel(WidgetViewModel widget, ClockSettings settings, AppServices services)
    {
        Widget = widget;
        Settings = settings;
        _services = services;
        // The first delegate ignores its argument and recomputes everything. The second reads
        // Settings.Seconds each time it is invoked, so it sees the current setting rather than the
        // value at construction.
        _subscription = services.Clock.Subscribe(_ => Update(), () => Settings.Seconds);
        Update();
    }

    public WidgetViewModel Widget { get; }
    public ClockSettings Settings { get; }

    public bool IsAnalog => Settings.Face == ClockFace.Analog;
    public bool IsDigital => !IsAnalog;
    public bool ShowSeconds => Settings.Seconds;
    public bool ShowDate => Settings.Date;
    /// <summary>
    /// Derived from AmPm, so Update raises its change by hand. AmPm is empty whenever the 24-hour
    /// format applies.
    /// </summary>
    public bool ShowAmPm => IsDigital && AmPm.Length > 0;

    /// <summary>
    /// Called by the view when the clock settings changed.
    /// </summary>
    public void SettingsChanged()
    {
        // These properties only read Settings, so nothing else notifies the view when the settings
        // object changes.
        OnPropertyChanged(nameof(IsAnalog));
        OnPropertyChanged(nameof(IsDigital));
        OnPropertyChanged(nameof(ShowSeconds));
        OnPropertyChanged(nameof(ShowDate));
        Update();
        _services.Clock.Reschedule();
    }

    void Update()
    {
        var now = Now();
        // A null setting follows the culture: a lowercase h in the short time pattern means a
        // 12-hour clock. For example, "h:mm tt" gives true and "HH:mm" gives false.
        var hour12 = Settings.Hour12 ?? CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains('h');

        TimeText = now.ToString(hour12 ? "h:mm" : "HH:mm", CultureInfo.CurrentCulture);
        // Invariant culture keeps the colon literal, because in a format string ':' stands for the
        // culture's time separator.
        SecondsText = Settings.Seconds ? now.ToString(":ss", CultureInfo.InvariantCulture) : "";
        AmPm = hour12 ? now.ToString("tt", CultureInfo.CurrentCulture) : "";
        OnPropertyChanged(nameof(ShowAmPm));

        // "ddd" is the abbreviated weekday name and "M" is the culture's month-and-day pattern.
        DateText = now.ToString("ddd", CultureInfo.CurrentCulture) + ", " + now.ToString("M", CultureInfo.CurrentCulture);

        // Only the time of day in the displayed zone is passed, so the hands agree with the
        // digital text.
        var (hour, minute, second) = ClockMath.HandAngles(TimeOnly.FromDateTime(now), Settings.Seconds);
        HourAngle = hour;
        MinuteAngle = minute;
        SecondAngle = second;
    }

    DateTime Now()
    {
        var timeZone = Settings.TimeZone;
        // A null or empty id both mean local time.
        if (timeZone is { Length: > 0 })
        {
            try
            {
                return TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(timeZone));
            }
            catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
            {
                // an invalid time zone falls back on the local time, no crash
            }
        }

        return DateTime.Now;
    }

    public void Dispose()
    {
        // Stops the clock service from invoking Update on this instance.
        _subscription.Dispose();
    }
}
