using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;

namespace DesktopLinks.Interop;

/// <summary>
/// Hebt Kontextmenüs und Hinweisfelder auf die Ebene "immer im Vordergrund",
/// über die Benutzeroberfläche selbst, damit sie nicht von deren Fenster
/// verdeckt werden.
/// </summary>
internal static class PopupLayer
{
    /// <summary>
    /// Maps each open context menu to its window handle, so a menu whose window is gone can be
    /// dropped even if its Closed event never arrived.
    /// </summary>
    private static readonly Dictionary<object, nint> OpenMenus = new();

    /// <summary>
    /// Wird ausgelöst, sobald das letzte sichtbare Menü geschlossen wurde. Das
    /// Fenster richtet sich dann wieder zum Schreibtisch aus; solange ein Menü
    /// geöffnet ist, bliebe es über der Benutzeroberfläche.
    /// </summary>
    public static event Action? AllMenusClosed;

    public static bool AnyMenuOpen
    {
        get
        {
            // Schließt sich ein Menü nicht ordentlich – etwa anwendungsweit
            // ausgelöst, während es geöffnet ist –, bliebe sein Eintrag für
            // immer. Fehlt das Fenster zu einem Eintrag, ist das Menü zu.
            foreach (var menu in OpenMenus
                         .Where(entry => !Native.IsWindow(entry.Value))
                         .Select(entry => entry.Key).ToList())
                OpenMenus.Remove(menu);

            // Reading this property also prunes stale entries, so it has a side effect on the
            // dictionary.
            return OpenMenus.Count > 0;
        }
    }

    /// <summary>
    /// Meldet die Klassenbehandler für das Öffnen und Schließen von Kontextmenüs
    /// und für das Öffnen von Hinweisfeldern an. Nur Kontextmenüs werden
    /// verfolgt, damit bekannt ist, ob noch eines offen ist.
    /// </summary>
    public static void Register()
    {
        // Class handlers apply to every ContextMenu and ToolTip in the process; calling Register
        // twice would attach each handler twice.
        System.Windows.EventManager.RegisterClassHandler(typeof(ContextMenu), ContextMenu.OpenedEvent, new System.Windows.RoutedEventHandler(OnOpened));
        System.Windows.EventManager.RegisterClassHandler(typeof(ContextMenu), ContextMenu.ClosedEvent, new System.Windows.RoutedEventHandler(OnMenuClosed));
        System.Windows.EventManager.RegisterClassHandler(typeof(ToolTip), ToolTip.OpenedEvent, new System.Windows.RoutedEventHandler(OnOpened));
    }

    private static void OnOpened(object sender, System.Windows.RoutedEventArgs e)
    {
        // A menu or tooltip without its own Win32 window cannot be raised; it is neither tracked
        // nor moved.
        if (System.Windows.PresentationSource.FromVisual((System.Windows.Media.Visual)sender) is not HwndSource source)
            return;

        // Tooltips are raised but not tracked, so they never delay AllMenusClosed.
        if (sender is ContextMenu)
            OpenMenus[sender] = source.Handle;

        // Menüs und Hinweise dürfen den Fokus nie bekommen.
        Native.SetWindowPos(source.Handle, Native.HWND_TOPMOST, 0, 0, 0, 0,
            Native.SWP_NOSIZE | Native.SWP_NOMOVE | Native.SWP_NOACTIVATE);
    }

    private static void OnMenuClosed(object sender, System.Windows.RoutedEventArgs e)
    {
        // Fires only when this call actually removed a tracked menu and none remain; a second
        // Closed for the same menu does nothing.
        if (OpenMenus.Remove(sender) && !AnyMenuOpen)
            AllMenusClosed?.Invoke();
    }
}
