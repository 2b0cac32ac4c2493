namespace DesktopLinks.Core.Info;

/// <summary>Pure angle math for the analog clock; the view only renders it.</summary>
public static class ClockMath
{
    /// <summary>
    /// Hand angles in degrees, clockwise from 12.
    /// </summary>
    /// <param name="time">The current local time.</param>
    /// <param name="sweepMinute">
    /// Advance the minute hand continuously with the seconds hand. The hour
    /// hand always advances continuously (it is what makes it an hour hand).
    /// </param>
    /// <returns>Hour, minute and second angles.</returns>
    public static (double Hour, double Minute, double Second) HandAngles(TimeOnly time, bool sweepMinute)
    {
        var second = time.Second * 6.0;
        // Sweep adds 0.1 degrees per second, a full 6 degrees over one minute.
        var minute = time.Minute * 6.0 + (sweepMinute ? time.Second * 0.1 : 0.0);
        // The hour hand advances 0.5 degrees per minute, so at 3:30 it reads 105 degrees.
        var hour = time.Hour % 12 * 30.0 + time.Minute * 0.5;

        return (hour, minute, second);
    }

    /// <summary>
    /// How long to wait until just after the next displayed change, so the
    /// clock updates exactly once per tick instead of drifting through it.
    /// </summary>
    /// <remarks>
    /// Firing 15 ms <em>after</em> the boundary matters: rendering has latency,
    /// and a frame drawn a few milliseconds before the wall clock catches up
    /// would repaint the same minute twice.
    /// </remarks>
    /// <param name="now">Local now.</param>
    /// <param name="seconds">True when the largest visible change is a second.</param>
    public static TimeSpan UntilNextTick(DateTime now, bool seconds)
    {
        var period = seconds ? TimeSpan.TicksPerSecond : TimeSpan.TicksPerMinute;

        // Waits for the rest of the period plus 15 ms. At 12:00:40.250 with minute ticks, that is
        // 19.75 s + 15 ms.
        return TimeSpan.FromTicks(period - now.Ticks % period) + TimeSpan.FromMilliseconds(15);
    }
}
