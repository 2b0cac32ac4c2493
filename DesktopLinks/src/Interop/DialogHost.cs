using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

namespace DesktopLinks.Interop;

/// <summary>Rückfragen und Ordnerauswahl über dem Fenster eines Widgets.</summary>
internal static class DialogHost
{
    /// <summary>Fragt mit Ja/Nein; true für Ja.</summary>
    public static bool Confirm(nint owner, string message)
    {
        const string caption = "DesktopLinks";
        var result = Owner(owner) is { } window
            ? MessageBox.Show(window, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question)
            : MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
        return result == MessageBoxResult.Yes;
    }

    /// <summary>Zeigt die Ordnerauswahl bei <paramref name="current"/>; null, wenn abgebrochen.</summary>
    public static string? PickFolder(nint owner, string title, string? current)
    {
        var dialog = new OpenFolderDialog { Title = title, InitialDirectory = current ?? "" };
        var chosen = Owner(owner) is { } window ? dialog.ShowDialog(window) : dialog.ShowDialog();
        return chosen == true ? dialog.FolderName : null;
    }

    /// <summary>Das WPF-Fenster zum Handle, falls es eines ist.</summary>
    private static Window? Owner(nint handle) =>
        handle == nint.Zero ? null : HwndSource.FromHwnd(handle)?.RootVisual as Window;
}
