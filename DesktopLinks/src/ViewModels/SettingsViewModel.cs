/*
 * Backs the settings window. The constructor reads the current autostart state and the
 * single-click setting, and the generated change handlers write them back: autostart through
 * Autostart.Set, and the click setting into the config followed by a save request. Commands
 * forward widget and template creation to AppServices and open the data directory or the imprint
 * page through the shell. Failures when changing autostart or opening the imprint are logged and
 * shown in a warning box instead of being thrown.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopLinks.Core.Model;
using DesktopLinks.Interop;

namespace DesktopLinks.ViewModels;

/// <summary>Inhalt des Einstellungsfensters.</summary>
public partial class SettingsViewModel : ObservableObject
{
    /// <summary>Impressumsseite des Autors.</summary>
    public const string ImprintUrl = "https://vendor.example/impressum/";

    private readonly AppServices _services;

    [ObservableProperty] private bool _startWithWindows;
    [ObservableProperty] private bool _singleClickLaunch;

    internal SettingsViewModel(AppServices services)
    {
        _services = services;
        // Backing fields are set directly so the change handlers, which write autostart and save
        // the config, don't run while loading.
        _startWithWindows = Autostart.IsEnabled(services.AutostartCommand);
        _singleClickLaunch = services.Config.Settings.SingleClickLaunch;
    }

    public string DataDirectory => _services.DataDirectory;

    public string Version =>
        "Version " + (Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "?");

    public string Copyright =>
        Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "";

    [RelayCommand]
    private void NewWidget(WidgetKind kind) => _services.CreateWidget(kind);

    [RelayCommand]
    private void NewTemplate() => _services.CreateTemplate();

    [RelayCommand]
    private void OpenDataDirectory()
    {
        // Creating the folder first, which does nothing if it exists, lets the shell open it even
        // before any data was written.
        Directory.CreateDirectory(DataDirectory);
        Process.Start(new ProcessStartInfo(DataDirectory) { UseShellExecute = true });
    }

    /// <summary>Öffnet das Impressum im Standardbrowser.</summary>
    [RelayCommand]
    private void OpenImprint()
    {
        try
        {
            // UseShellExecute hands the address to the system's default handler instead of
            // starting it as a program.
            Process.Start(new ProcessStartInfo(ImprintUrl) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Log.Write($"Öffnen von {ImprintUrl} fehlgeschlagen: {ex.Message}");
            MessageBox.Show($"Die Seite konnte nicht geöffnet werden:\n{ImprintUrl}",
                "DesktopLinks", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    partial void OnStartWithWindowsChanged(bool value)
    {
        try
        {
            // Only access, security and I/O errors are caught here; any other exception propagates
            // out of the property setter.
            Autostart.Set(value, _services.AutostartCommand);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            Log.Write($"Autostart konnte nicht geändert werden: {ex.Message}");
            MessageBox.Show("Der Autostart konnte nicht geändert werden:\n" + ex.Message,
                "DesktopLinks", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    partial void OnSingleClickLaunchChanged(bool value)
    {
        _services.Config.Settings.SingleClickLaunch = value;
        _services.RequestSave();
    }
}
