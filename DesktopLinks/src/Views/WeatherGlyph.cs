/*
 * Turns a WeatherSymbol into the text of one weather glyph for a binding; each case maps to a
 * fixed character, and any unmatched value gives "".
 */
using System.Globalization;
using System.Windows.Data;
using DesktopLinks.Core.Info;

namespace DesktopLinks.Views;

/// <summary>A weather symbol as the character that draws it in Segoe UI Symbol.</summary>
public sealed class WeatherGlyph : IValueConverter
{
    /// <summary>
    /// Some symbols share a glyph, e.g. Drizzle and Rain.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        WeatherSymbol.Clear => "\u2600",
        WeatherSymbol.MostlyClear => "\U0001F324",
        WeatherSymbol.PartlyCloudy => "\u26C5",
        WeatherSymbol.Overcast => "\u2601",
        WeatherSymbol.Fog => "\U0001F32B",
        WeatherSymbol.Drizzle or WeatherSymbol.Rain => "\U0001F327",
        WeatherSymbol.Showers => "\U0001F326",
        WeatherSymbol.Sleet or WeatherSymbol.SnowShowers => "\U0001F328",
        WeatherSymbol.Snow => "\u2744",
        WeatherSymbol.Thunder => "\u26C8",
        _ => "",
    };

    /// <summary>
    /// One-way only; binding back throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
