/*
 * Starts the desktop widget app. It first claims a named mutex tied to the data directory so that
 * only one instance runs per directory, then sets up logging and a global error handler, and loads
 * the configuration, stopping if the format is not supported. After that it builds the shared
 * services, the widget manager, the desktop watcher and the tray icon, in that order. On exit,
 * pending manager state is flushed before the tray icon and mutex are released.
 */
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using DesktopLinks.Core.Model;
using DesktopLinks.Core.Persistence;

namespace DesktopLinks;

public partial class App : Application
{
    private Mutex? _mutex;
    private WidgetManager? _manager;
    private TrayIcon? _tray;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        string dataDirectory = AppServices.ResolveDataDirectory(e.Args);
        // The lowercased path is hashed with SHA-256 and the first 16 hex characters (8 bytes) are
        // kept. Different directories can therefore run side by side, while paths that differ only
        // in case share one instance.
        string instanceId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(dataDirectory.ToLowerInvariant()))).Substring(0, 16);
        // The field keeps the mutex owned for the whole process lifetime.
        _mutex = new Mutex(initiallyOwned: true, name: "DesktopLinks-" + instanceId, createdNew: out bool first);
        if (!first)
        {
            Shutdown();
            return;
        }

        // Logging is initialised before the handler is attached so that the handler can write to
        // it.
        Log.Init(dataDirectory);
        DispatcherUnhandledException += (_, args) =>
        {
            Log.Write("Unerwarteter Fehler: " + args.Exception);
            MessageBox.Show("Unerwarteter Fehler:\n" + args.Exception.Message, "DesktopLinks", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the app running after showing the error.
            args.Handled = true;
        };

        Interop.PopupLayer.Register();

        var store = new ConfigStore(dataDirectory);
        AppConfig config;
        // Only NotSupportedException is caught; it ends the app with exit code 1.
        try { config = store.Load(); }
        catch (NotSupportedException ex)
        {
            MessageBox.Show(ex.Message, "DesktopLinks", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(1);
            return;
        }
        if (store.Notice is { } notice)
        {
            Log.Write(notice);
            MessageBox.Show(notice, "DesktopLinks", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // The backup is taken only after a successful load.
        store.BackupCurrent();

        var services = new AppServices(dataDirectory, config, store)
        {
            AutostartCommand = Interop.Autostart.CommandFor(e.Args),
        };
        _manager = new WidgetManager(services);
        Interop.DesktopWatcher.Start(_manager);
        _manager.ShowAll();
        // The foreground can already be the desktop while the app starts; nothing fires then.
        Interop.DesktopWatcher.Evaluate();
        _tray = new TrayIcon(_manager, dataDirectory, Shutdown);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Flushing runs before disposal so that the latest widget state is not lost.
        _manager?.Flush();
        _tray?.Dispose();
        _mutex?.Dispose();
        base.OnExit(e);
    }
}
