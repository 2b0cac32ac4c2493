using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DesktopLinks.Core.Info;
using DesktopLinks.Core.Model;

namespace DesktopLinks.ViewModels;

/// <summary>Eine Zelle im Raster: die Zahl, die Umrandung und der Text fürs Bildschirmleseprogramm.</summary>
public sealed record CalendarDayCell(
    string Text, bool IsToday, bool IsOtherMonth, bool IsWeekend, string Label);

/// <summary>Eine Zeile im Raster: die Wochennummer und die sieben Tage.</summary>
public sealed record CalendarWeekRow(string Number, IReadOnlyList<CalendarDayCell> Days);

/// <summary>Die Kalenderdaten des Widgets: ein Monat, browsbar, "Heute" merkt sich.</summary>
public partial class CalendarViewModel : ObservableObject, IDisposable
{
    private readonly IDisposable _subscription;
    /// <summary>
    /// Holds the day last seen, so OnTick can tell a date change from an ordinary tick and Today()
    /// knows where to jump.
    /// </summary>
    private DateOnly _today = DateOnly.FromDateTime(DateTime.Now);
    /// <summary>
    /// Always the first of a month; Previous and Next step from it with AddMonths, so no
    /// day-of-month clamping happens.
    /// </summary>
    private DateOnly _month;

    /// <summary>Die Spalten-Überschriften, schon in der Reihenfolge der Woche ab deren Anfang, in der aktuellen Kultur.</summary>
    public IReadOnlyList<string> DayNames { get; }

    // Das Drumherum: neben dem Raster der Monat und die Vor/Zurück/Heute-Knöpfe.
    [ObservableProperty] private string _title = "";
    [ObservableProperty] private IReadOnlyList<CalendarWeekRow> _weeks = [];

    internal CalendarViewModel(WidgetViewModel widget, CalendarSettings settings, AppServices services)
    {
        Widget = widget;
        Settings = settings;
        // Opens on the current month.
        _month = new DateOnly(_today.Year, _today.Month, 1);
        var culture = CultureInfo.CurrentCulture;
        // Headers are taken in the same order as the grid columns, both starting at the culture's
        // first day of week.
        DayNames = CalendarMath.WeekDays(culture.DateTimeFormat.FirstDayOfWeek)
            .Select(day => ViewModels.DayNames.Short(day, culture)).ToList();

        // Die Uhr aus AppServices; beim Tageswechsel wird der Kalender neu aufgebaut.
        _subscription = services.Clock.Subscribe(OnTick, () => false);
        // Builds once at construction so Title and Weeks are filled before the first clock tick.
        Build();
    }

    /// <summary>Das Vaterobjekt: Farben und Schriftart aus seinem Format.</summary>
    public WidgetViewModel Widget { get; }

    public CalendarSettings Settings { get; }
    public bool ShowWeekNumbers => Settings.WeekNumbers;
    /// <summary>
    /// Call after Settings.WeekNumbers changes; the bound property reads through and raises no
    /// notification itself.
    /// </summary>
    public void SettingsChanged() => OnPropertyChanged(nameof(ShowWeekNumbers));

    [RelayCommand]
    private void Previous() => Show(_month.AddMonths(-1));

    [RelayCommand]
    private void Next() => Show(_month.AddMonths(1));

    [RelayCommand]
    private void Today() => Show(new DateOnly(_today.Year, _today.Month, 1));

    private void Show(DateOnly month)
    {
        _month = month;
        Build();
    }

    private void OnTick(DateTime now)
    {
        var today = DateOnly.FromDateTime(now);
        if (today == _today) return;

        // Checks whether the user was looking at the old today's month before _today changes; only
        // then does the view follow the date across midnight, while a browsed month stays put.
        var wasShown = _month.Year == _today.Year && _month.Month == _today.Month;
        _today = today;
        // Example: showing March, midnight into April 1 moves the view to April; showing May, it
        // stays on May and only the today mark moves.
        if (wasShown) _month = new DateOnly(today.Year, today.Month, 1);
        // Rebuilds even when the month stays, so the IsToday mark moves to the new day.
        Build();
    }

    private void Build()
    {
        var culture = CultureInfo.CurrentCulture;
        var info = culture.DateTimeFormat;
        // "MMMM yyyy" in the current culture, e.g. "März 2025" under de-DE.
        Title = _month.ToString("MMMM yyyy", culture);
        // Rows use the culture's week start and week rule, so week numbers match the locale.
        Weeks = CalendarMath.Month(_month.Year, _month.Month, info.FirstDayOfWeek, info.CalendarWeekRule)
            .Select(week => new CalendarWeekRow(
                week.Number.ToString(culture),
                week.Days.Select(day => new CalendarDayCell(
                    day.Day.ToString(culture),
                    IsToday: day == _today,
                    IsOtherMonth: day.Month != _month.Month,
                    IsWeekend: day.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday,
                    Label: day.ToString("D", culture))).ToList()))
            .ToList();
    }

    /// <summary>
    /// Ends the clock subscription so the clock no longer calls OnTick on this instance.
    /// </summary>
    public void Dispose() => _subscription.Dispose();
}
