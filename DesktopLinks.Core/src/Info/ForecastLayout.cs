namespace DesktopLinks.Core.Info;

/// <summary>Horizontal forecast sizing, testable without a canvas.</summary>
public static class ForecastLayout
{
    /// <summary>Wide enough for a narrow two-digit temperature pair or a weekday.</summary>
    public const double ColumnWidth = 56.0;

    /// <summary>Height of a forecast row.</summary>
    public const double RowHeight = 30.0;

    /// <summary>The most days ever shown.</summary>
    public const int MaxDays = 10;

    /// <summary>How many columns of available length fit.</summary>
    public static int Days(double space, double slot, int available) =>
        Math.Clamp((int)Math.Floor(space / slot), 0, Math.Min(available, MaxDays));
}
