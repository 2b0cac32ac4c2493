using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Threading;

namespace DesktopLinks.Interop;

/// <summary>
/// Beobachtet, ob der Desktop selbst den obersten Arbeitsplatz bildet. Das ist
/// genau dann der Fall, wenn ein sichtbares Progman- oder WorkerW-Fenster der
/// Shell in der Z-Reihenfolge vor dem Anker liegt.
///
/// Bewegungen der Z-Reihenfolge selbst melden keine Win32-Ereignisse. Sie folgen
/// deshalb auf Vordergrundereignisse mit einem kurzen Nachlauf.
/// </summary>
internal static class DesktopWatcher
{
    private const int WS_DISABLED = 0x08000000;
    private const int WM_DISPLAYCHANGE = 0x007E;

    private static WidgetManager? _manager;
    private static HwndSource? _source;
    private static Native.WinEventDelegate? _proc;
    private static DispatcherTimer? _pollTimer;
    private static DispatcherTimer? _displayTimer;
    private static DispatcherTimer? _settleTimer;
    private static uint _taskbarCreated;
    private static int _ticks;

    /// <summary>
    /// Der unsichtbare Anker für die Z-Reihenfolge der Widgets: er liegt ganz unten.
    /// </summary>
    public static nint Sentinel { get; private set; }

    public static void Start(WidgetManager manager)
    {
        _manager = manager;

        // Zero size, disabled and no-activate keep the sentinel from being seen, clicked or
        // focused.
        _source = new HwndSource(new HwndSourceParameters("DesktopLinks.Sentinel")
        {
            WindowStyle = Native.WS_POPUP | WS_DISABLED,
            ExtendedWindowStyle = Native.WS_EX_TOOLWINDOW | Native.WS_EX_NOACTIVATE,
            Width = 0,
            Height = 0,
        });
        _source.AddHook(SentinelProc);
        Sentinel = _source.Handle;
        SentinelToBottom();
        _taskbarCreated = Native.RegisterWindowMessage("TaskbarCreated");

        // Bewegungen der Z-Reihenfolge berichtet Windows nicht.
        _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        _pollTimer.Tick += (_, _) =>
        {
            Evaluate();
            // Polling goes on while the desktop counts as raised, and stops only once it is
            // lowered and the granted ticks are used up.
            if (!manager.Raised && --_ticks <= 0)
                _pollTimer.Stop();
        };

        // Nach einer Änderung der Anzeige werden die Platzierungen neu angewendet.
        _displayTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        // A burst of display messages restarts this timer each time, so placements are applied
        // once, 400 ms after the last one.
        _displayTimer.Tick += (_, _) =>
        {
            _displayTimer.Stop();
            manager.ReapplyPlacements();
            // Restarting, not just starting, pushes the second pass two seconds past the latest
            // display change.
            _settleTimer.Stop();
            _settleTimer.Start();
        };

        // Und nach einer kurzen Beruhigungszeit noch einmal.
        _settleTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        _settleTimer.Tick += (_, _) =>
        {
            _settleTimer.Stop();
            manager.ReapplyPlacements();
        };

        // The hook runs on this thread's message loop, since it was set with no flags; the field
        // keeps the delegate alive so the native callback never targets a collected delegate.
        _proc = (_, _, _, _, _, _, _) =>
        {
            Evaluate();
            // Each foreground change grants eight more polls, about two seconds at 250 ms, to
            // catch Z-order moves that follow it.
            _ticks = 8;
            _pollTimer.Start();
        };

        // Vordergrundwechsel lösen eine Prüfung und einen kurzen Nachlauf aus.
        Native.SetWinEventHook(Native.EVENT_SYSTEM_FOREGROUND, Native.EVENT_SYSTEM_FOREGROUND, IntPtr.Zero, _proc, 0, 0, 0);
    }

    public static void SentinelToBottom()
    {
        Native.SetWindowPos(Sentinel, Native.HWND_BOTTOM, 0, 0, 0, 0,
            Native.SWP_NOSIZE | Native.SWP_NOMOVE | Native.SWP_NOACTIVATE);
    }

    public static void Evaluate()
    {
        if (_manager == null) return;
        var raised = IsDesktopRaised();
        if (raised != _manager.Raised)
            _manager.SetRaised(raised);
    }

    private static bool IsDesktopRaised()
    {
        // Nur die Shell selbst bildet den Desktop ab: ein fremdes Fenster mit
        // demselben Klassennamen zählt nicht.
        Native.GetWindowThreadProcessId(Native.GetShellWindow(), out var shell);

        foreach (var window in Native.ZOrder())
        {
            // The walk runs from the top; reaching the sentinel means no desktop window lies above
            // it, so the desktop is not raised.
            if (window == Sentinel) return false;
            if (!Native.IsWindowVisible(window)) continue;
            var cls = Native.ClassOf(window);
            if (cls != "Progman" && cls != "WorkerW") continue;
            Native.GetWindowThreadProcessId(window, out var owner);
            if (owner != shell) continue;
            // Kleine Fenster derselben Klassen verdecken den Desktop nicht.
            Native.GetWindowRect(window, out var frame);
            // A 200 pixel minimum in each direction skips small shell helper windows of these
            // classes.
            if (frame.Right - frame.Left < 200) continue;
            if (frame.Bottom - frame.Top < 200) continue;

            return true;
        }
        return false;
    }

    private static IntPtr SentinelProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        switch (msg)
        {
            case Native.WM_WINDOWPOSCHANGING:
            {
                // Der Anker bleibt bei jeder Änderung der Z-Reihenfolge ganz unten.
                var windowPos = Marshal.PtrToStructure<Native.WINDOWPOS>(lParam);
                // Only moves that change the Z-order are redirected; pure size or position changes
                // pass unchanged.
                if ((windowPos.flags & Native.SWP_NOZORDER) == 0)
                {
                    windowPos.hwndInsertAfter = Native.HWND_BOTTOM;
                    // The altered struct is written back into the caller's memory, which is how
                    // the new insert position takes effect.
                    Marshal.StructureToPtr(windowPos, lParam, false);
                }
                break;
            }
            case WM_DISPLAYCHANGE:
            // Only a work area change counts among setting changes; other settings leave
            // placements alone.
            case Native.WM_SETTINGCHANGE when wParam.ToInt64() == Native.SPI_SETWORKAREA:
                // Ordnet die Widgets neu an, nachdem sich Anzeige oder Arbeitsbereich geändert haben.
                _displayTimer?.Stop();
                _displayTimer?.Start();
                break;
            default:
                // Nach einem Neustart des Explorers geht die alte Z-Reihenfolge verloren.
                if (_taskbarCreated != 0 && msg == _taskbarCreated)
                {
                    Log.Write("Explorer wurde neu gestartet; Z-Reihenfolge wird neu gesetzt.");
                    _manager?.Restack(false);
                    Evaluate();
                }
                break;
        }
        return IntPtr.Zero;
    }
}
