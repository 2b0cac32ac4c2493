using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;
using DesktopLinks.Core.Layout;
using DesktopLinks.Core.Model;
using DesktopLinks.Interop;
using DesktopLinks.ViewModels;

namespace DesktopLinks.Views;

/// <summary>One widget window. It has no title bar of its own: dragging starts from the
/// widget's header (<see cref="WidgetView.HeaderDragStarted"/>), resizing from the chrome's
/// resize border, and the widget stays at desktop level.</summary>
internal partial class WidgetWindow : Window
{
    private const double CollapsedHeight = 36;
    private const double MinExpandedHeight = 90;
    private const double HeaderHeight = 34;
    private const double GridDip = 20;

    private readonly WidgetManager _manager;
    private bool _userMoving;
    private bool _restackPending;
    private bool _ready;
    private readonly bool _blur;
    private bool _moving;
    private PixelRect _moveStart;
    private Dictionary<WidgetWindow, PixelRect>? _followers;

    internal WidgetWindow(WidgetViewModel viewModel, WidgetManager manager)
    {
        ViewModel = viewModel;
        _manager = manager;
        InitializeComponent();
        _blur = viewModel.Blur;
        // WPF only permits changing AllowsTransparency before the window handle exists, so this
        // has to be set in the constructor.
        AllowsTransparency = !_blur; // transparency and the blur backdrop are mutually exclusive
        DataContext = viewModel;
        Title = "DesktopLinks – " + viewModel.Title;
        MinWidth = MinContentSize(viewModel.Kind).Width;
        ApplyFrame();
        Width = System.Math.Max(MinWidth, viewModel.Model.Width);
        // ApplyFrame sets MinHeight first, so a stored height below the minimum for this kind is
        // raised to it.
        Height = viewModel.Collapsed ? CollapsedHeight : System.Math.Max(MinHeight, viewModel.Model.Height);
        viewModel.PropertyChanged += OnViewModelChanged;

        // Drag the tile by its header, click it to select.
        View.HeaderDragStarted += (_, _) =>
        {
            if (ViewModel.Fullscreen) return; // fullscreen fits the window; it cannot be moved
            RestoreIfZoomed();
            // A drag without the select modifier on an unselected widget ends the selection.
            var modifierDown = Native.SelectModifierDown;
            DragMove();             // blocks until the mouse goes up
            // DragMove leaves the select modifier and the selection state as they were, so this
            // test uses the state from before the drag.
            if (!modifierDown && !ViewModel.IsSelected) _manager.ClearSelection();
        };
        View.SelectionToggleRequested += (_, _) => _manager.ToggleSelection(ViewModel);
    }

    internal WidgetViewModel ViewModel { get; }
    internal nint Handle { get; private set; }

    protected override void OnSourceInitialized(System.EventArgs e)
    {
        base.OnSourceInitialized(e);
        Handle = new WindowInteropHelper(this).Handle;
        HwndSource.FromHwnd(Handle).AddHook(WndProc);
        // A tool window without a taskbar button, not activated until the first frame is
        // drawn (see _ready).
        SetExStyle(Native.WS_EX_APPWINDOW, false);
        SetExStyle(Native.WS_EX_NOACTIVATE | Native.WS_EX_TOOLWINDOW, true);
        // Rewrite the style once so WM_STYLECHANGING normalizes it.
        Native.SetWindowLongPtr(Handle, Native.GWL_STYLE, Native.GetWindowLongPtr(Handle, Native.GWL_STYLE));
        if (_blur)
        {
            HwndSource.FromHwnd(Handle).CompositionTarget.BackgroundColor = Colors.Transparent;
            ApplyBackdrop();
        }
        ApplyPlacement();
    }

    /// <summary>Backdrop for the tinted panel: acrylic blur behind the window with the
    /// widget's tint. Corners are rounded except in fullscreen. Where this Windows version
    /// offers no blur, the widget shows only its colour, and nothing is tried again.</summary>
    private void ApplyBackdrop()
    {
        if (!_blur || ViewModel.BlurUnavailable || Handle == nint.Zero) return;
        Native.SetWindowCorners(Handle, round: !ViewModel.Fullscreen);
        var tint = ViewModel.Tint;
        if (!Native.SetAcrylic(Handle, tint.A, tint.R, tint.G, tint.B))
        {
            Log.Write("Weichzeichnen wird von dieser Windows-Version nicht unterstützt; " +
                      "das Widget zeigt nur die Farbe.");
            ViewModel.ReportBlurUnavailable();
        }
    }

    /// <summary>Unhooks this window from its view model.</summary>
    internal void Detach() => ViewModel.PropertyChanged -= OnViewModelChanged;

    /// <summary>Drops the binding to the view model and closes the window.</summary>
    internal void Retire()
    {
        DataContext = null;
        Close();
    }

    /// <summary>Brings a maximized or minimized window back to its normal state without
    /// activating it.</summary>
    private void RestoreIfZoomed()
    {
        if (Native.IsZoomed(Handle) || Native.IsIconic(Handle))
            Native.ShowWindow(Handle, Native.SW_SHOWNOACTIVATE);
    }

    protected override void OnContentRendered(System.EventArgs e)
    {
        base.OnContentRendered(e);
        ApplyPlacement();       // again: WPF may follow the content size and trigger a move
        _manager.Restack(force: false);
        // Once the application is idle after the first frame, the window may be activated.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, () =>
        {
            // Clearing WS_EX_NOACTIVATE lets the window take activation again. _ready stops
            // WM_ACTIVATE from reordering widgets before this point.
            SetExStyle(Native.WS_EX_NOACTIVATE, false); // see _ready
            _ready = true;
        });
    }

    /// <summary>Set or clear single extended-window-style flags, preserving all others.</summary>
    private void SetExStyle(long flags, bool set)
    {
        long current = Native.GetWindowLongPtr(Handle, Native.GWL_EXSTYLE).ToInt64();
        Native.SetWindowLongPtr(Handle, Native.GWL_EXSTYLE, new nint(
            set ? current | flags : current & ~flags));
    }

    private void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(WidgetViewModel.Title):
                Title = "DesktopLinks – " + ViewModel.Title;
                break;
            case nameof(WidgetViewModel.Collapsed):
                ApplyFrame();
                ApplyPlacement();   // collapsed: only the header remains
                break;
            case nameof(WidgetViewModel.Fullscreen):
                ApplyFrame();
                ApplyPlacement();   // else the widget keeps its old size as collapsed or fullscreen panel
                ApplyBackdrop();    // square corners only while fullscreen
                _manager.Restack(force: false);
                break;
            case nameof(WidgetViewModel.Tint):
                ApplyBackdrop();
                break;
            case nameof(WidgetViewModel.MinimalHeader):
                ApplyFrame();   // the header height changed: recompute the size limits
                break;
        }
    }

    /// <summary>Border widths and size limits of the current frame state. Fullscreen mode has
    /// no frame and cannot be resized; collapsed, only the header remains, so the height is
    /// locked.</summary>
    private void ApplyFrame()
    {
        bool fullscreen = ViewModel.Fullscreen;
        bool collapsed = ViewModel.Collapsed;
        ResizeMode = fullscreen ? ResizeMode.NoResize : ResizeMode.CanResize;
        if (collapsed)
        {
            MinHeight = MaxHeight = CollapsedHeight;
        }
        else
        {
            MaxHeight = double.PositiveInfinity;
            // Links keep a fixed minimum; other widgets need their content minimum plus the
            // header, if shown.
            MinHeight = ViewModel.IsLinks ? MinExpandedHeight
                : MinContentSize(ViewModel.Kind).Height + (ViewModel.ShowHeader ? HeaderHeight : 0);
        }
        var border = fullscreen ? new Thickness(0)
                    : collapsed ? new Thickness(6, 0, 6, 0)  // vertical resizing is off anyway: keep a little width grip
                    : new Thickness(6);
        WindowChrome.SetWindowChrome(this, new WindowChrome
        {
            CaptionHeight = 0,          // the widgets are content, not title-barred windows
            CornerRadius = new CornerRadius(0),
            GlassFrameThickness = new Thickness(0),
            UseAeroCaptionButtons = false,
            ResizeBorderThickness = border,
        });
    }

    /// <summary>Minimum content size per kind. Links needs header + a few icons;
    /// other widgets can be smaller but still need room for their controls.</summary>
    private static Size MinContentSize(WidgetKind kind) => kind switch
    {
        WidgetKind.Clock => new Size(200, 80),
        _ => new Size(180, MinExpandedHeight),
    };

    /// <summary>Moves and sizes the window according to the model, in device pixels on the
    /// resolved monitor. Fullscreen fills the monitor's work area; collapsed keeps only the
    /// header height.</summary>
    internal void ApplyPlacement()
    {
        if (Handle == nint.Zero) return;
        RestoreIfZoomed();          // a maximized window cannot be moved: the position would be dropped
        var node = ViewModel.Model;
        var monitor = PlacementMath.Resolve(node.Placement.Monitor, MonitorService.All());
        PixelRect target;
        if (ViewModel.Fullscreen)
        {
            target = monitor.Work;
        }
        else
        {
            target = PlacementMath.ToPixels(node.Placement, node.Width, node.Height, monitor,
                shownHeightDip: ViewModel.Collapsed ? CollapsedHeight : null);
        }
        // The first call moves without resizing, so the resize in the second call applies at the
        // target position and its monitor's DPI rather than at the old one. Dropping the first
        // call can let a DPI change between monitors rescale the size.
        Native.SetWindowPos(Handle, nint.Zero, target.Left, target.Top, 0, 0,
            Native.SWP_NOSIZE | Native.SWP_NOZORDER | Native.SWP_NOACTIVATE);
        Native.SetWindowPos(Handle, nint.Zero, target.Left, target.Top, target.Width, target.Height,
            Native.SWP_NOZORDER | Native.SWP_NOACTIVATE);
    }

    /// <summary>The window's current rectangle in device pixels.</summary>
    internal PixelRect CurrentRect()
    {
        Native.GetWindowRect(Handle, out Native.RECT r);
        return new PixelRect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
    }

    /// <summary>Carries the selected widgets along during a group drag. Pure moves (no
    /// resize, no Z-order change, no activation): the position capture runs once, when the
    /// drag ends.</summary>
    private void MoveFollowers()
    {
        if (_followers is null) return;
        PixelRect current = CurrentRect();
        int dx = current.Left - _moveStart.Left, dy = current.Top - _moveStart.Top;
        // Each follower is offset from the rectangle it had when the drag began, not from where it
        // was last frame, so rounding errors do not add up during the drag.
        foreach ((var widget, PixelRect start) in _followers)
            Native.SetWindowPos(widget.Handle, nint.Zero, start.Left + dx, start.Top + dy, 0, 0,
                Native.SWP_NOSIZE | Native.SWP_NOZORDER | Native.SWP_NOACTIVATE);
    }

    /// <summary>Records the window's current position and size as the widget's placement.
    /// Called after user interactions (move end, resize end), not during drags.</summary>
    internal void CapturePlacement()
    {
        if (ViewModel.Fullscreen) return; // keep the remembered panel position
        Native.GetWindowRect(Handle, out Native.RECT r);
        MonitorArea monitor = MonitorService.FromWindow(Handle);
        var node = ViewModel.Model;
        // Collapsed: keep the remembered height, store only the width. The collapsed height
        // is the header only, so it is not stored.
        node.Width = System.Math.Round((r.Right - r.Left) / monitor.Scale);
        if (!ViewModel.Collapsed)
            node.Height = System.Math.Round((r.Bottom - r.Top) / monitor.Scale);
        // The stored height is used even when collapsed, so the saved placement describes the
        // expanded panel rather than the header strip. Example: a height of 300 at a scale of 1.25
        // gives 375 pixels.
        var pixels = new PixelRect(r.Left, r.Top, r.Right - r.Left,
            (int)System.Math.Round(node.Height * monitor.Scale));
        node.Placement = PlacementMath.FromPixels(pixels, monitor);
        _manager.RememberLayouts();
    }

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        switch (msg)
        {
            case Native.WM_WINDOWPOSCHANGING:
                {
                    // The WINDOWPOS is copied out, changed, and written back only when a rule
                    // changed it. Untouched changes keep the caller's original structure.
                    var pos = Marshal.PtrToStructure<Native.WINDOWPOS>(lParam);
                    bool changed = KeepOnDesktopLevel(ref pos);
                    changed |= SnapToGrid(ref pos);
                    if (changed) Marshal.StructureToPtr(pos, lParam, false);
                }
                break;
            case Native.WM_ACTIVATE:
                // A widget that is activated is brought to the front of the widget layer,
                // once the window is ready and the layer is not raised as a whole.
                if ((wParam.ToInt64() & 0xFFFF) != 0 && _ready && !_manager.Raised && _manager.BringToFront(this))
                    Dispatcher.BeginInvoke(() => _manager.Restack(force: false));
                break;
            case Native.WM_WINDOWPOSCHANGED:
                if (_restackPending)
                {
                    // Restack itself calls SetWindowPos. Calling it synchronously from inside this
                    // message would reenter the window manager during the pending position change.
                    _restackPending = false; // asynchronously: must not deadlock in SendMessage
                    Dispatcher.BeginInvoke(() => _manager.Restack(force: false));
                }
                if (_moving) MoveFollowers(); // carry the selection along with the drag
                break;
            case Native.WM_MOVING:
                // WM_MOVING comes only during an interactive move. A plain resize leaves _moving
                // false, so followers move only when the widget itself is dragged.
                _moving = _userMoving; // programmatic SetWindowPos calls never trigger this
                break;
            case Native.WM_STYLECHANGING:
                // Whatever WPF writes into the styles: no minimize/maximize boxes, and a tool
                // window without a taskbar button.
                if (wParam.ToInt64() == Native.GWL_STYLE)
                {
                    var ss = Marshal.PtrToStructure<Native.STYLESTRUCT>(lParam);
                    ss.styleNew &= ~(Native.WS_MINIMIZEBOX | Native.WS_MAXIMIZEBOX);
                    Marshal.StructureToPtr(ss, lParam, false);
                }
                else if (wParam.ToInt64() == Native.GWL_EXSTYLE)
                {
                    var ss = Marshal.PtrToStructure<Native.STYLESTRUCT>(lParam);
                    ss.styleNew = (ss.styleNew & ~Native.WS_EX_APPWINDOW) | Native.WS_EX_TOOLWINDOW;
                    Marshal.StructureToPtr(ss, lParam, false);
                }
                break;
            case Native.WM_SYSCOMMAND:
                // Widgets cannot be minimized or maximized through system commands.
                if (((long)wParam & 0xFFF0) is (Native.SC_MINIMIZE or Native.SC_MAXIMIZE)) handled = true;
                break;
            case Native.WM_ENTERSIZEMOVE:
                _userMoving = true;
                _moveStart = CurrentRect();
                // Only a selected widget drags the rest of the selection. The start rectangles are
                // taken once so later moves can add the same offset to each.
                _followers = ViewModel.IsSelected
                    ? _manager.SelectedExcept(this).ToDictionary(w => w, w => w.CurrentRect())
                    : null;
                break;
            case Native.WM_EXITSIZEMOVE:
                _userMoving = false;
                // A click on the header with no movement ends with the same rectangle, so no
                // placement is written and no layouts are remembered.
                if (CurrentRect() != _moveStart)
                {
                    CapturePlacement();
                    // Followers are captured only after a real drag, never after a resize, because
                    // a resize leaves their rectangles unchanged.
                    if (_moving && _followers is not null)
                        foreach (var widget in _followers.Keys) widget.CapturePlacement();
                }
                _moving = false;
                _followers = null;
                break;
        }
        return nint.Zero;
    }

    /// <summary>Keeps the window at the bottom of the Z-order unless the manager has raised
    /// the whole widget layer. Changes that carry <c>SWP_NOZORDER</c> pass unchanged.</summary>
    private bool KeepOnDesktopLevel(ref Native.WINDOWPOS pos)
    {
        if (_manager.Raised) return false; // toolbar switch: raise the whole widget layer
        if ((pos.flags & Native.SWP_NOZORDER) != 0) return false;
        // A request that is already for the bottom needs no rewrite and no restack.
        if (pos.hwndInsertAfter == Native.HWND_BOTTOM) return false;
        pos.hwndInsertAfter = Native.HWND_BOTTOM;
        // Restack later, after WM_WINDOWPOSCHANGED, unless the restack itself moved the window.
        if (!_manager.IsRestacking) _restackPending = true;
        return true;
    }

    /// <summary>Snaps user moves and resizes to a grid of <see cref="GridDip"/> logical pixels.
    /// Only while Ctrl is held, and only the user's move/size: programmatic placement
    /// (ApplyPlacement and friends) stays exact. A change already on the grid is not
    /// rewritten.</summary>
    private bool SnapToGrid(ref Native.WINDOWPOS pos)
    {
        if (!_userMoving) return false;
        if ((pos.flags & Native.SWP_NOSIZE) != 0 && (pos.flags & Native.SWP_NOMOVE) != 0) return false;
        // GetKeyState is negative while the key is down, so a value of zero or more means Ctrl is
        // up and no snapping happens.
        if (Native.GetKeyState(Native.VK_CONTROL) >= 0) return false;

        Native.GetWindowRect(Handle, out Native.RECT cur);
        var current = new PixelRect(cur.Left, cur.Top, cur.Right - cur.Left, cur.Bottom - cur.Top);
        // SWP_NOMOVE/SWP_NOSIZE keep the window's current position/size; Windows still
        // reports the (0, 0) it passed in.
        var proposed = new PixelRect(
            (pos.flags & Native.SWP_NOMOVE) != 0 ? current.Left : pos.x,
            (pos.flags & Native.SWP_NOMOVE) != 0 ? current.Top : pos.y,
            (pos.flags & Native.SWP_NOSIZE) != 0 ? current.Width : pos.cx,
            (pos.flags & Native.SWP_NOSIZE) != 0 ? current.Height : pos.cy);

        MonitorArea monitor = MonitorService.FromWindow(Handle);
        // Example: at a scale of 1.5 the grid is 30 device pixels. The minimum of 1 keeps a tiny
        // scale from producing a zero grid.
        int grid = System.Math.Max(1, (int)System.Math.Round(GridDip * monitor.Scale)); // logical grid, device pixels
        // If the size is unchanged the window is only being moved, so the whole rectangle shifts.
        // Otherwise the resize snapping works from the current rectangle to decide which edges
        // moved.
        PixelRect snapped = proposed.Width == current.Width && proposed.Height == current.Height
            ? PlacementMath.SnapMove(proposed, monitor.Work, grid)
            : PlacementMath.SnapResize(proposed, current, monitor.Work, grid);
        // The rectangle is already on the grid, so the message is left untouched.
        if (snapped == proposed) return false;

        // Write position and size, and let both take effect.
        (pos.x, pos.y, pos.cx, pos.cy) = (snapped.Left, snapped.Top, snapped.Width, snapped.Height);
        // The snapped values are ignored while either flag is set, so both flags are cleared even
        // when the original change was only a move or only a resize.
        pos.flags &= ~(Native.SWP_NOSIZE | Native.SWP_NOMOVE);
        return true;
    }
}
