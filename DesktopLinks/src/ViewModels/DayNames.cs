using System.Globalization;

namespace DesktopLinks.ViewModels;

internal static class DayNames
{
    /// <summary>
    /// Two-letter abbreviation ("Mo", "Di", "Mi" ...) as printed in the table head
    /// of the desktop calendar. A trailing dot is dropped and longer abbreviations
    /// are cut to two characters.
    /// </summary>
    public static string Short(DayOfWeek day, CultureInfo culture)
    {
        // The cast works because AbbreviatedDayNames starts with Sunday, matching DayOfWeek.Sunday
        // = 0.
        var abbreviation = culture.DateTimeFormat.AbbreviatedDayNames[(int)day].TrimEnd('.');
        // "Mo." becomes "Mo" after the trim; "Mon" is cut to "Mo".
        return abbreviation.Length <= 2 ? abbreviation : abbreviation[..2];
    }
}
