/*
 * Gathers the Win32 entry points, structures and constants the widget windows use for Z-order,
 * window styles, window messages, monitor enumeration and the blur and corner effects. Most
 * members are plain P/Invoke declarations, called directly by other code. A few wrappers add logic
 * of their own: GetWindowLongPtr and SetWindowLongPtr pick the 64- or 32-bit entry point by
 * pointer size, ZOrder collects EnumWindows results into a list, and SetAcrylic marshals an accent
 * policy into unmanaged memory it frees before returning. Nothing here holds state beyond
 * constants.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace DesktopLinks.Interop;

/// <summary>Die Win32-Aufrufe, Strukturen und Konstanten der Fenster- und Monitorverwaltung.</summary>
internal static class Native
{
    /// <summary>
    /// Passed as hWndInsertAfter to SetWindowPos; -1 and 1 are pseudo-handles that name a Z-order
    /// position, not real windows.
    /// </summary>
    public const nint HWND_TOPMOST = -1;
    public const nint HWND_BOTTOM = 1;

    /// <summary>
    /// Bits OR-ed into SetWindowPos's flags, e.g. SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE = 0x0013
    /// changes only the Z-order without activating.
    /// </summary>
    public const uint SWP_NOSIZE = 0x0001;
    public const uint SWP_NOMOVE = 0x0002;
    public const uint SWP_NOZORDER = 0x0004;
    public const uint SWP_NOACTIVATE = 0x0010;

    /// <summary>
    /// Negative indices select the style and extended-style words for GetWindowLongPtr and
    /// SetWindowLongPtr.
    /// </summary>
    public const int GWL_STYLE = -16;
    public const int GWL_EXSTYLE = -20;

    /// <summary>
    /// WS_POPUP has the top bit set, so unchecked keeps its bit pattern as a negative int.
    /// </summary>
    public const int WS_POPUP = unchecked((int)0x80000000);
    public const int WS_MINIMIZEBOX = 0x00020000;
    public const int WS_MAXIMIZEBOX = 0x00010000;
    public const int WS_EX_TOOLWINDOW = 0x00000080;
    public const int WS_EX_NOACTIVATE = 0x08000000;
    public const int WS_EX_APPWINDOW = 0x00040000;

    /// <summary>
    /// Message ids compared against the msg argument of a window procedure hook.
    /// </summary>
    public const int WM_ACTIVATE = 0x0006;
    public const int WM_SETTINGCHANGE = 0x001A;
    public const int WM_WINDOWPOSCHANGING = 0x0046;
    public const int WM_WINDOWPOSCHANGED = 0x0047;
    public const int WM_STYLECHANGING = 0x007C;
    public const int WM_SYSCOMMAND = 0x0112;
    public const int WM_MOVING = 0x0216;
    public const int WM_ENTERSIZEMOVE = 0x0231;
    public const int WM_EXITSIZEMOVE = 0x0232;

    /// <summary>
    /// Compared with the wParam of WM_SYSCOMMAND.
    /// </summary>
    public const int SC_MINIMIZE = 0xF020;
    public const int SC_MAXIMIZE = 0xF030;
    /// <summary>
    /// Arrives as the wParam of WM_SETTINGCHANGE when a monitor's work area changes, e.g. when the
    /// taskbar moves.
    /// </summary>
    public const int SPI_SETWORKAREA = 0x002F;
    /// <summary>
    /// Event id for SetWinEventHook, raised when a different window comes to the foreground.
    /// </summary>
    public const uint EVENT_SYSTEM_FOREGROUND = 0x0003;
    /// <summary>
    /// Bit tested in MONITORINFOEX.dwFlags.
    /// </summary>
    public const int MONITORINFOF_PRIMARY = 0x0001;
    public const int VK_SHIFT = 0x10;
    public const int VK_CONTROL = 0x11;
    public const int SW_SHOWNOACTIVATE = 4;

    /// <summary>
    /// Holds edges, not a size: width is Right - Left.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int Left, Top, Right, Bottom; }

    /// <summary>
    /// The layout lParam points to in WM_WINDOWPOSCHANGING and WM_WINDOWPOSCHANGED; field order
    /// must match the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPOS
    {
        public nint hwnd;
        public nint hwndInsertAfter;
        public int x, y, cx, cy;
        public uint flags;
    }

    /// <summary>
    /// The layout lParam points to in WM_STYLECHANGING.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STYLESTRUCT { public int styleOld, styleNew; }

    /// <summary>
    /// cbSize must hold Marshal.SizeOf of this struct before GetMonitorInfo, or the call fails.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MONITORINFOEX
    {
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public int dwFlags;
        /// <summary>
        /// Fixed 32-character buffer, as the native struct declares it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szDevice;
    }

    /// <summary>
    /// cb must hold the struct's size before EnumDisplayDevices.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DISPLAY_DEVICE
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
    }

    /// <summary>
    /// Native code calls this delegate, so the instance passed to SetWinEventHook must stay
    /// referenced while the hook lives, or the garbage collector may free it.
    /// </summary>
    public delegate void WinEventDelegate(nint hWinEventHook, uint eventType, nint hwnd,
        int idObject, int idChild, uint idEventThread, uint dwmsEventTime);

    /// <summary>
    /// Returning true continues the enumeration.
    /// </summary>
    public delegate bool MonitorEnumProc(nint hMonitor, nint hdc, nint lprcMonitor, nint dwData);

    private delegate bool EnumWindowsProc(nint hwnd, nint lParam);

    /// <summary>
    /// SetLastError lets a failure be read with Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

    [DllImport("user32.dll")]
    public static extern bool GetWindowRect(nint hWnd, out RECT rect);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    private static extern nint GetWindowLongPtr64(nint hWnd, int index);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
    private static extern int GetWindowLong32(nint hWnd, int index);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern nint SetWindowLongPtr64(nint hWnd, int index, nint value);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
    private static extern int SetWindowLong32(nint hWnd, int index, int value);

    /// <summary>32-bit Windows has no ...LongPtr entry points.</summary>
    public static nint GetWindowLongPtr(nint hWnd, int index) =>
        nint.Size == 8 ? GetWindowLongPtr64(hWnd, index) : GetWindowLong32(hWnd, index);

    /// <summary>
    /// On 32-bit a nint is 32 bits, so the cast to int loses nothing.
    /// </summary>
    public static nint SetWindowLongPtr(nint hWnd, int index, nint value) =>
        nint.Size == 8 ? SetWindowLongPtr64(hWnd, index, value) : SetWindowLong32(hWnd, index, (int)value);

    [DllImport("user32.dll")]
    public static extern bool IsWindow(nint hWnd);

    [DllImport("user32.dll")]
    public static extern bool IsWindowVisible(nint hWnd);

    [DllImport("user32.dll")]
    public static extern bool IsZoomed(nint hWnd);

    [DllImport("user32.dll")]
    public static extern bool IsIconic(nint hWnd);

    [DllImport("user32.dll")]
    public static extern bool ShowWindow(nint hWnd, int command);

    /// <summary>
    /// The high bit of the result is set while the key is down, which makes the short negative.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern short GetKeyState(int virtualKey);

    /// <summary>
    /// The same name yields the same message id in every process.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern uint RegisterWindowMessage(string name);

    [DllImport("user32.dll")]
    public static extern nint SetWinEventHook(uint eventMin, uint eventMax, nint hmodWinEventProc,
        WinEventDelegate proc, uint idProcess, uint idThread, uint flags);

    [DllImport("user32.dll")]
    public static extern uint GetWindowThreadProcessId(nint hWnd, out uint processId);

    [DllImport("user32.dll")]
    public static extern nint GetShellWindow();

    [DllImport("user32.dll")]
    public static extern nint MonitorFromWindow(nint hWnd, uint flags);

    [DllImport("user32.dll")]
    public static extern bool EnumDisplayMonitors(nint hdc, nint clip, MonitorEnumProc proc, nint data);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFOEX info);

    [DllImport("shcore.dll")]
    public static extern int GetDpiForMonitor(nint hMonitor, int dpiType, out uint dpiX, out uint dpiY);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool EnumDisplayDevices(string? device, uint deviceNumber, ref DISPLAY_DEVICE displayDevice, uint flags);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc proc, nint lParam);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(nint hWnd, StringBuilder name, int capacity);

    [DllImport("user32.dll")]
    private static extern bool SetWindowCompositionAttribute(nint hWnd, ref WindowCompositionAttributeData data);

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hWnd, int attribute, ref int value, int size);

    /// <summary>Shift is held: the modifier that adds a widget to the selection. Ctrl snaps a move to the grid.</summary>
    public static bool SelectModifierDown => GetKeyState(VK_SHIFT) < 0;

    /// <summary>The top-level windows, from the top of the Z-order down.</summary>
    public static List<nint> ZOrder()
    {
        // The callback returns true so enumeration runs through every window, in top-down order.
        var windows = new List<nint>();
        EnumWindows((hwnd, _) => { windows.Add(hwnd); return true; }, nint.Zero);
        return windows;
    }

    /// <summary>The window's class name.</summary>
    public static string ClassOf(nint hwnd)
    {
        // A zero return means failure and yields "".
        var name = new StringBuilder(256);
        return GetClassName(hwnd, name, name.Capacity) > 0 ? name.ToString() : "";
    }

    /// <summary>
    /// Values for SetWindowCompositionAttribute and DwmSetWindowAttribute.
    /// </summary>
    private const int WCA_ACCENT_POLICY = 19;
    private const int ACCENT_ENABLE_ACRYLICBLURBEHIND = 4;
    private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
    private const int DWMWCP_DONOTROUND = 1;
    private const int DWMWCP_ROUND = 2;

    [StructLayout(LayoutKind.Sequential)]
    private struct AccentPolicy
    {
        public int AccentState, AccentFlags, GradientColor, AnimationId;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct WindowCompositionAttributeData
    {
        public int Attribute;
        public nint Data;
        public int SizeOfData;
    }

    /// <summary>
    /// Acrylic blur behind the window, tinted with the given colour. Acrylic came with Windows 10
    /// 1803 (build 17134); false where Windows doesn't offer it.
    /// </summary>
    public static bool SetAcrylic(nint hwnd, byte a, byte r, byte g, byte b)
    {
        // Below build 17134 the call is not made at all.
        if (Environment.OSVersion.Version.Build < 17134)
            return false;
        // The tint is packed as AABBGGRR.
        var accent = new AccentPolicy { AccentState = ACCENT_ENABLE_ACRYLICBLURBEHIND, GradientColor = (a << 24) | (b << 16) | (g << 8) | r };
        // With a=0x99, r=0x20, g=0x30, b=0x50 the tint packs to 0x99503020. The one size value
        // serves both the allocation and SizeOfData.
        var size = Marshal.SizeOf<AccentPolicy>();
        // Data takes a pointer, so the struct is copied into unmanaged memory.
        var memory = Marshal.AllocHGlobal(size);
        try
        {
            // false: the block is freshly allocated, so there is no old content to release.
            Marshal.StructureToPtr(accent, memory, false);
            var data = new WindowCompositionAttributeData { Attribute = WCA_ACCENT_POLICY, Data = memory, SizeOfData = size };
            return SetWindowCompositionAttribute(hwnd, ref data);
        }
        catch (EntryPointNotFoundException)
        {
            // The entry point is looked up at the first call, so a user32 without it throws here.
            return false;
        }
        finally
        {
            // Runs on success, failure and exception alike.
            Marshal.FreeHGlobal(memory);
        }
    }

    /// <summary>Rounded or square corners through DWM; a Windows before 11 leaves them as they are.</summary>
    public static void SetWindowCorners(nint hwnd, bool round)
    {
        // A local, because DwmSetWindowAttribute takes the value by reference.
        var preference = round ? DWMWCP_ROUND : DWMWCP_DONOTROUND;
        // Windows 10 answers with an error code, which is ignored.
        DwmSetWindowAttribute(hwnd, DWMWA_WINDOW_CORNER_PREFERENCE, ref preference, sizeof(int));
    }
}
