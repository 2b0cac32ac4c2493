using System.Globalization;

namespace DesktopLinks.Core.Info;

/// <summary>A displayed week of a month.</summary>
/// <param name="Number">ISO week under Monday/FirstFourDayWeek; the given rule otherwise.</param>
/// <param name="Days">Seven consecutive dates starting at the chosen first day.</param>
public sealed record CalendarWeek(int Number, IReadOnlyList<DateOnly> Days);

/// <summary>Pure month-grid arithmetic; the widget draws what this returns.</summary>
public static class CalendarMath
{
    /// <summary>Rows always shown: 42 cells hold any month in any start-day configuration.</summary>
    public const int WeeksShown = 6;

    /// <summary>The six weeks of <paramref name="year"/>-<paramref name="month"/>.</summary>
    /// <remarks>
    /// The rule applies to <em>displayed</em> weeks, so under the default
    /// <c>(Sunday, FirstDay)</c> the first column may run into the previous
    /// year. That is what people want from a wall calendar.
    /// </remarks>
    public static IReadOnlyList<CalendarWeek> Month(
        int year, int month, DayOfWeek firstDayOfWeek, CalendarWeekRule rule)
    {
        var first = new DateOnly(year, month, 1);
        // Counts the leading days from the previous month: if the 1st is a Wednesday and weeks
        // start on Sunday, the offset is 3. The +7 keeps the remainder non-negative.
        var offset = ((int)first.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
        var start = first.AddDays(-offset);

        var weeks = new List<CalendarWeek>(WeeksShown);
        for (var row = 0; row < WeeksShown; row++)
        {
            var days = new DateOnly[7];
            for (var column = 0; column < 7; column++) days[column] = start.AddDays(column);
            // Each row is numbered by its first day, so a week spanning New Year takes the old
            // year's number.
            weeks.Add(new(WeekNumber(start, firstDayOfWeek, rule), days));
            start = start.AddDays(7);
        }

        return weeks;
    }

    /// <summary>Week number of the week starting <paramref name="weekStart"/>.</summary>
    public static int WeekNumber(DateOnly weekStart, DayOfWeek firstDayOfWeek, CalendarWeekRule rule)
    {
        var date = weekStart.ToDateTime(TimeOnly.MinValue);

        // Only Monday with FirstFourDayWeek uses ISOWeek. Calendar.GetWeekOfYear can return 53
        // where ISO gives week 1, such as for the last days of December.
        return firstDayOfWeek is DayOfWeek.Monday && rule is CalendarWeekRule.FirstFourDayWeek
            ? ISOWeek.GetWeekOfYear(date)
            : CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, rule, firstDayOfWeek);
    }

    /// <summary><paramref name="firstDayOfWeek"/> followed by the six that follow it.</summary>
    public static IReadOnlyList<DayOfWeek> WeekDays(DayOfWeek firstDayOfWeek) =>
        [.. Enumerable.Range(0, 7)
            .Select(i => (DayOfWeek)(((int)firstDayOfWeek + i) % 7))];
}
