using System.Windows.Threading;
using DesktopLinks.Core.Info;

namespace DesktopLinks.Info;

/// <summary>
/// Ein gemeinsamer Takt für alle Uhr-Schilder statt je eines eigenen Zeitgebers. Der Takt
/// wird jeweils auf den nächsten Wechsel gestellt, den die Empfänger brauchen; ohne
/// Empfänger ruht er.
/// </summary>
internal sealed class ClockService
{
    /// <summary>
    /// Background priority lets clock updates yield to input and rendering.
    /// </summary>
    private readonly DispatcherTimer _timer = new(DispatcherPriority.Background);
    private readonly List<Listener> _listeners = [];

    public ClockService() => _timer.Tick += (_, _) =>
    {
        var now = DateTime.Now;
        // Iterates over a copy so a callback may unsubscribe itself or others without breaking the
        // loop.
        foreach (var listener in _listeners.ToArray())
            listener.Callback(now);
        // Each tick re-aligns to the next boundary instead of repeating a fixed interval, so drift
        // does not build up.
        Schedule();
    };

    /// <summary>
    /// Meldet einen Empfänger an, bis die Anmeldung gelöst wird. Braucht irgendein Empfänger
    /// Sekunden, läuft der Takt im Sekundenwechsel, sonst im Minutenwechsel.
    /// </summary>
    /// <param name="callback">Empfänger, der bei jedem Takt die aktuelle Zeit erhält.</param>
    /// <param name="needsSeconds">Wird bei jeder Neuplanung gefragt, ob der Empfänger Sekunden braucht.</param>
    /// <returns>Anmeldehalter; wird er gelöst, schweigt der Empfänger.</returns>
    public IDisposable Subscribe(Action<DateTime> callback, Func<bool> needsSeconds)
    {
        var listener = new Listener(callback, needsSeconds);
        _listeners.Add(listener);
        Schedule();
        return new Subscription(this, listener);
    }

    /// <summary>Stellt den Takt erneut ein, etwa wenn sich der Sekundenbedarf geändert hat.</summary>
    public void Reschedule() => Schedule();

    private void Schedule()
    {
        // Stopped first so an empty listener list leaves no timer running.
        _timer.Stop();
        if (_listeners.Count == 0)
            return;   // kein Schild mehr – kein Takt
        // One listener needing seconds puts every listener on the per-second beat.
        _timer.Interval = ClockMath.UntilNextTick(DateTime.Now, _listeners.Any(listener => listener.NeedsSeconds()));
        _timer.Start();
    }

    private sealed record Listener(Action<DateTime> Callback, Func<bool> NeedsSeconds);

    /// <summary>Hebt einen einzelnen Empfänger wieder auf.</summary>
    /// <param name="service">Taktgeber, der den Empfänger trennt.</param>
    /// <param name="listener">Der zu trennende Empfänger.</param>
    private sealed class Subscription(ClockService service, Listener listener) : IDisposable
    {
        public void Dispose()
        {
            // Only the first Dispose reschedules; repeated calls are harmless.
            if (service._listeners.Remove(listener))
                service.Schedule();
        }
    }
}
