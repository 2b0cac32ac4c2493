/*
 * Owns the widget windows and keeps two orders in step: _windows and Config.Widgets both hold the
 * front-most widget at index 0, which Add, BringToFront and Restack rely on. The constructor wires
 * the manager's operations into AppServices so view models can call back into it. Changes go
 * through RequestSave, which delays writing to the store by 500 ms; Flush writes a pending save at
 * once. Appearance and info-settings dialogs are kept at one per widget in dictionaries, and each
 * entry is removed when its dialog closes. A key built from the monitor arrangement selects the
 * layout under which placements are remembered.
 */
using System.Windows;
using System.Windows.Threading;
using DesktopLinks.Core.Layout;
using DesktopLinks.Core.Model;
using DesktopLinks.Interop;
using DesktopLinks.ViewModels;
using DesktopLinks.Views;

namespace DesktopLinks;

internal sealed class WidgetManager
{
    private readonly AppServices _services;
    /// <summary>
    /// Index 0 is the front-most widget, in the same order as Config.Widgets. It can hold windows
    /// whose Handle is still zero, and Shown filters those out.
    /// </summary>
    private readonly List<WidgetWindow> _windows = [];
    private readonly DispatcherTimer _saveTimer;
    private SettingsWindow? _settingsWindow;
    private readonly Dictionary<WidgetViewModel, AppearanceWindow> _appearanceWindows = new();
    private readonly Dictionary<WidgetViewModel, InfoSettingsWindow> _infoWindows = new();
    /// <summary>
    /// Set after the first failed save, so the warning box appears once per run; later failures are
    /// only logged.
    /// </summary>
    private bool _saveErrorShown;
    /// <summary>
    /// Set when a restack is asked for while a popup menu is open; the AllMenusClosed handler then
    /// runs it.
    /// </summary>
    private bool _restackDeferred;
    /// <summary>
    /// Empty until ActivateLayout finds a non-empty key; new nodes record their placement under it.
    /// </summary>
    private string _layoutKey = "";

    public bool Raised { get; private set; }
    /// <summary>
    /// True only for the duration of Restack and of the placement loop in ReapplyPlacements.
    /// </summary>
    public bool IsRestacking { get; private set; }

    public WidgetManager(AppServices services)
    {
        _services = services;
        services.RequestSave = RequestSave;
        services.CreateWidget = kind => CreateWidget(kind);
        services.CreateTemplate = CreateTemplate;
        services.ConfigureWidget = Configure;
        services.ToggleSelection = ToggleSelection;
        services.SelectAll = SelectAll;
        services.ClearSelection = ClearSelection;
        // BeginInvoke queues Recreate on the UI thread, so it runs after the current call has
        // returned rather than inside it.
        services.RecreateWindow = widget => Application.Current.Dispatcher.BeginInvoke(() => Recreate(widget));
        services.DeleteWidget = Delete;
        services.EditAppearance = EditAppearance;
        services.OpenSettings = OpenSettings;
        // Returns a new list on each call, so callers can iterate it while windows are added or
        // removed.
        services.Widgets = () => _windows.Select(w => w.ViewModel).ToList();
        services.PickFolder = PickFolder;

        _saveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        // The timer stops itself first, so each burst of requests leads to one save.
        _saveTimer.Tick += (_, _) =>
        {
            _saveTimer.Stop();
            Save();
        };

        PopupLayer.AllMenusClosed += () =>
        {
            if (_restackDeferred)
                Restack();
        };
    }

    public void ShowAll()
    {
        // The layout is activated before any window is shown, and windows are appended in config
        // order, which keeps index 0 front-most. With an empty config, a Links widget titled
        // "Desktop" is created.
        ActivateLayout();
        foreach (var node in _services.Config.Widgets)
            Show(node);

        if (_windows.Count == 0)
            CreateWidget(WidgetKind.Links, "Desktop");
    }

    public void CreateWidget(WidgetKind kind = WidgetKind.Links, string? title = null)
    {
        // New widgets cascade 32 px down and right, wrapping every 8 windows: with 3 windows the
        // widget goes to 216,216; with 8 it is back at 120,120.
        var offset = 32.0 * (_windows.Count % 8);
        var node = NewNode(kind, 120 + offset, 120 + offset, title: title);
        var widget = Add(node);
        RequestSave();
        // Weather widgets open their settings dialog right after they are created.
        if (kind == WidgetKind.Weather)
            Configure(widget);
    }

    /// <summary>
    /// Builds a three-widget group: a 280x130 clock at x,y; a calendar below it at y+138; and a
    /// weather column at x+288. The weather column is 394 tall, which equals 130+8+256, matching
    /// the two stacked widgets. Each Add inserts at index 0, so weather ends up front-most.
    /// </summary>
    public void CreateTemplate()
    {
        var offset = 32.0 * (_windows.Count % 8);
        const double gap = 8;
        var x = 120 + offset;
        var y = 120 + offset;

        Add(NewNode(WidgetKind.Clock, x, y, width: 280, height: 130));
        Add(NewNode(WidgetKind.Calendar, x, y + 130 + gap, width: 280, height: 256));

        var weatherX = x + 280 + gap;
        var weather = Add(NewNode(WidgetKind.Weather, weatherX, y, width: 250, height: 394));
        RequestSave();
        Configure(weather);
    }

    private WidgetNode NewNode(WidgetKind kind, double x, double y,
        double? width = null, double? height = null, string? title = null)
    {
        // The monitor that Resolve returns for an empty name is used, and its Id is stored in the
        // placement.
        var monitor = PlacementMath.Resolve("", MonitorService.All());
        // An explicit width, height or title overrides these per-kind defaults; Links and any
        // other kind take the last arm.
        var (defaultTitle, defaultWidth, defaultHeight) = kind switch
        {
            WidgetKind.Clock => ("Uhr", 260.0, 130.0),
            WidgetKind.Calendar => ("Kalender", 270.0, 250.0),
            WidgetKind.Weather => ("Wetter", 560.0, 104.0),
            _ => ("Neues Widget", 460.0, 320.0)
        };
        var node = new WidgetNode
        {
            Kind = kind,
            Header = kind == WidgetKind.Links ? HeaderMode.Full : HeaderMode.Minimal,
            Title = title ?? defaultTitle,
            Width = width ?? defaultWidth,
            Height = height ?? defaultHeight,
            Placement = new Placement { Monitor = monitor.Id, X = x, Y = y },
            Appearance = _services.Config.Settings.DefaultAppearance?.Clone() ?? new Appearance()
        };
        // The initial placement is recorded under the current layout key, the same call
        // RememberLayouts makes for every node.
        LayoutProfiles.Remember(node, _layoutKey);
        return node;
    }

    private WidgetViewModel Add(WidgetNode node)
    {
        // Inserting at index 0 in both lists keeps config order and window order matched, with the
        // new widget in front.
        _services.Config.Widgets.Insert(0, node);
        return Show(node, inFront: true);
    }

    private WidgetViewModel Show(WidgetNode node, bool inFront = false)
    {
        var window = new WidgetWindow(new WidgetViewModel(node, _services), this);
        if (inFront)
            _windows.Insert(0, window);
        else
            _windows.Add(window);
        window.Show();
        return window.ViewModel;
    }

    public bool BringToFront(WidgetWindow window)
    {
        // Returns false without saving when there are no windows, when the window is already
        // front-most, or when it isn't in the list; otherwise it moves to index 0 in both lists.
        if (_windows.Count == 0 || ReferenceEquals(_windows[0], window) || !_windows.Remove(window))
            return false;

        _windows.Insert(0, window);
        var nodes = _services.Config.Widgets;
        // The node is reinserted only if it was in the config list, so an untracked node is not
        // added.
        if (nodes.Remove(window.ViewModel.Model))
            nodes.Insert(0, window.ViewModel.Model);
        RequestSave();
        return true;
    }

    private void Delete(WidgetViewModel widget)
    {
        var window = _windows.FirstOrDefault(w => ReferenceEquals(w.ViewModel, widget));
        if (window is null)
            return;

        if (widget.Items.Count > 0)
        {
            // Folder widgets get a message saying the folder is kept; other widgets get a message
            // with the count of links being removed.
            var message = widget.IsFolder
                ? $"Widget «{widget.Title}» löschen?\n\nDer angezeigte Ordner und sein Inhalt bleiben unverändert."
                : $"Widget «{widget.Title}» mit {widget.Items.Count} Verknüpfung(en) löschen?\n\nDie Ziele selbst bleiben unverändert.";
            if (!DialogHost.Confirm(window.Handle, message))
                return;
        }

        // Only shortcut copies are removed from the shortcut store; the targets they point to are
        // not touched. This runs after confirmation; the prompt is skipped when the widget has no
        // items.
        foreach (var item in widget.Model.Items.Where(i => i.Kind == LinkKind.ShortcutFile))
            _services.Shortcuts.Delete(item.Target!);

        // Teardown order: the view model shuts down, the node leaves the config, the widget's
        // appearance and info dialogs close before its own window, then a save is queued.
        widget.Shutdown();
        _services.Config.Widgets.Remove(widget.Model);
        _windows.Remove(window);
        if (_appearanceWindows.Remove(widget, out var appearance))
            appearance.Close();
        if (_infoWindows.Remove(widget, out var infoSettings))
            infoSettings.Close();
        window.Close();
        RequestSave();
    }

    private void Recreate(WidgetViewModel widget)
    {
        var index = _windows.FindIndex(w => ReferenceEquals(w.ViewModel, widget));
        if (index < 0)
            return;

        // The new window takes the old one's index, so its stacking position is kept. The old
        // window is detached at once but retired only after the new one first renders its content.
        var old = _windows[index];
        var fresh = new WidgetWindow(widget, this);
        _windows[index] = fresh;
        old.Detach();
        fresh.ContentRendered += (_, _) => old.Retire();
        fresh.Show();
    }

    public void ToggleSelection(WidgetViewModel widget)
    {
        // Fullscreen widgets can't be toggled, SelectAll deselects them, and SelectedExcept leaves
        // them out.
        if (!widget.Fullscreen)
            widget.IsSelected = !widget.IsSelected;
    }

    public void SelectAll()
    {
        foreach (var window in _windows)
            window.ViewModel.IsSelected = !window.ViewModel.Fullscreen;
    }

    public void ClearSelection()
    {
        foreach (var window in _windows)
            window.ViewModel.IsSelected = false;
    }

    public IReadOnlyList<WidgetWindow> SelectedExcept(WidgetWindow dragged)
    {
        // Returns the other selected, non-fullscreen windows that have a handle, excluding the
        // dragged one.
        return Shown().Where(w =>
            !ReferenceEquals(w, dragged) && w.ViewModel.IsSelected && !w.ViewModel.Fullscreen).ToList();
    }

    private void EditAppearance(WidgetViewModel widget)
    {
        // One editor per widget: a repeated request activates the open editor, and the Closed
        // handler removes the entry so the next request builds a new one.
        if (_appearanceWindows.TryGetValue(widget, out var existing))
        {
            existing.Activate();
            return;
        }

        var anchor = _windows.FirstOrDefault(w => ReferenceEquals(w.ViewModel, widget));
        var editor = new AppearanceWindow(new AppearanceViewModel(widget, _services));
        _appearanceWindows[widget] = editor;
        editor.Closed += (_, _) => _appearanceWindows.Remove(widget);

        if (anchor is not null)
        {
            // Placement runs twice: once at SourceInitialized, when the handle first exists, and
            // again after ContentRendered, when the rendered size may differ.
            editor.SourceInitialized += (_, _) => PlaceBeside(editor, anchor);
            editor.ContentRendered += (_, _) => PlaceBeside(editor, anchor);
        }

        editor.Show();
    }

    private void Configure(WidgetViewModel widget)
    {
        // Only widgets with IsInfo get this dialog; it follows the same one-per-widget and
        // placement pattern as the appearance editor.
        if (!widget.IsInfo)
            return;

        if (_infoWindows.TryGetValue(widget, out var existing))
        {
            existing.Activate();
            return;
        }

        var anchor = _windows.FirstOrDefault(w => ReferenceEquals(w.ViewModel, widget));
        var window = new InfoSettingsWindow(new InfoSettingsViewModel(widget, _services));
        _infoWindows[widget] = window;
        window.Closed += (_, _) => _infoWindows.Remove(widget);

        if (anchor is not null)
        {
            window.SourceInitialized += (_, _) => PlaceBeside(window, anchor);
            window.ContentRendered += (_, _) => PlaceBeside(window, anchor);
        }

        window.Show();
    }

    /// <summary>
    /// Works in screen pixels through Win32. It prefers a spot 12 px right of the anchor, then 12
    /// px left of it, then 12 px inside the work area's right edge. The dialog is top-aligned with
    /// the anchor and clamped to the work area. Example: anchor right edge 1500, dialog 400 wide,
    /// work area right edge 1920: 1512+400=1912 fits, so x=1512.
    /// </summary>
    private static void PlaceBeside(Window dialog, WidgetWindow anchor)
    {
        var handle = new System.Windows.Interop.WindowInteropHelper(dialog).Handle;
        Native.GetWindowRect(anchor.Handle, out var a);
        Native.GetWindowRect(handle, out var r);
        var width = r.Right - r.Left;
        var height = r.Bottom - r.Top;

        var work = MonitorService.FromWindow(anchor.Handle).Work;
        var rightX = a.Right + 12;
        var leftX = a.Left - 12 - width;
        var x = rightX + width <= work.Right ? rightX
            : leftX >= work.Left ? leftX
            : work.Right - width - 12;

        var area = PlacementMath.Clamp(new PixelRect(x, a.Top, width, height), work);
        // The flags make this a move only; size, z-order and activation stay unchanged.
        Native.SetWindowPos(handle, IntPtr.Zero, area.Left, area.Top, 0, 0,
            Native.SWP_NOSIZE | Native.SWP_NOZORDER | Native.SWP_NOACTIVATE);
    }

    public void OpenSettings()
    {
        // One settings window at a time: a repeated call activates it, and Closed clears the field
        // so a new one can be made.
        if (_settingsWindow is not null)
        {
            _settingsWindow.Activate();
            return;
        }

        _settingsWindow = new SettingsWindow(new SettingsViewModel(_services));
        _settingsWindow.Closed += (_, _) => _settingsWindow = null;
        _settingsWindow.Show();
        _settingsWindow.Activate();
    }

    public void RequestSave()
    {
        // Restarting the timer delays the save to 500 ms after the last request. For example,
        // three requests 100 ms apart give one save 500 ms after the third.
        _saveTimer.Stop();
        _saveTimer.Start();
    }

    public void Flush()
    {
        // With no pending request, Flush does nothing.
        if (!_saveTimer.IsEnabled)
            return;
        _saveTimer.Stop();
        Save();
    }

    private void Save()
    {
        try
        {
            _services.Store.Save(_services.Config);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Write("Speichern fehlgeschlagen: " + ex.Message);
            if (_saveErrorShown)
                return;
            _saveErrorShown = true;
            MessageBox.Show(
                "Die Konfiguration konnte nicht gespeichert werden:\n" + ex.Message
                + "\n\nÄnderungen gehen beim Beenden verloren, solange das Problem besteht.",
                "DesktopLinks", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    public void Restack(bool force = false)
    {
        // While a popup menu is open, restacking is postponed unless forced.
        if (PopupLayer.AnyMenuOpen && !force)
        {
            _restackDeferred = true;
            return;
        }

        _restackDeferred = false;
        IsRestacking = true;
        try
        {
            if (Raised)
            {
                // Each HWND_TOPMOST call places a window above the ones set before it. Going back
                // to front, fullscreen first, leaves index 0 on top and fullscreen widgets under
                // the rest.
                foreach (var window in Shown().AsEnumerable().Reverse().OrderByDescending(w => w.ViewModel.Fullscreen))
                    Native.SetWindowPos(window.Handle, Native.HWND_TOPMOST, 0, 0, 0, 0,
                        Native.SWP_NOSIZE | Native.SWP_NOMOVE | Native.SWP_NOACTIVATE);
            }
            else
            {
                // Each HWND_BOTTOM call places a window beneath the ones set before it. Going
                // front to back, fullscreen last, gives the same relative order at the bottom of
                // the z-order.
                foreach (var window in Shown().OrderBy(w => w.ViewModel.Fullscreen))
                    Native.SetWindowPos(window.Handle, Native.HWND_BOTTOM, 0, 0, 0, 0,
                        Native.SWP_NOSIZE | Native.SWP_NOMOVE | Native.SWP_NOACTIVATE);
                DesktopWatcher.SentinelToBottom();
            }
        }
        finally
        {
            IsRestacking = false;
        }
    }

    public void SetRaised(bool raised)
    {
        Raised = raised;
        // Forced, so switching between raised and lowered takes effect even while a menu is open.
        Restack(true);
    }

    private void ActivateLayout()
    {
        var key = LayoutProfiles.Key(MonitorService.All());
        // Runs only for a non-empty key that differs from the active one.
        if (key.Length == 0 || key == _layoutKey)
            return;

        Log.Write("Monitor-Anordnung: " + key);
        _layoutKey = key;
        var changed = false;
        foreach (var node in _services.Config.Widgets)
            if (!LayoutProfiles.Restore(node, key) && node.Layouts is not { Count: > 0 })
            {
                LayoutProfiles.Remember(node, key);
                changed = true;
            }

        if (changed)
            RequestSave();
    }

    public void RememberLayouts()
    {
        // Records every node's current placement under the active key.
        foreach (var node in _services.Config.Widgets)
            LayoutProfiles.Remember(node, _layoutKey);
        RequestSave();
    }

    public void ReapplyPlacements()
    {
        ActivateLayout();
        IsRestacking = true;
        try
        {
            foreach (var window in Shown())
                window.ApplyPlacement();
        }
        finally
        {
            IsRestacking = false;
        }

        // If a menu is open, this restack waits until the menus close.
        Restack();
    }

    /// <summary>
    /// Only windows with a nonzero Handle are returned, because the Win32 calls here need one.
    /// </summary>
    private List<WidgetWindow> Shown() =>
        _windows.Where(w => w.Handle != IntPtr.Zero).ToList();

    private string? PickFolder(WidgetViewModel widget, string current)
    {
        var owner = _windows.FirstOrDefault(w => ReferenceEquals(w.ViewModel, widget));
        // The dialog is owned by the widget's window, or gets a zero owner handle when the widget
        // has no window here.
        return DialogHost.PickFolder(owner?.Handle ?? IntPtr.Zero,
            "Ordner wählen, dessen Inhalt das Widget zeigen soll", current);
    }
}
