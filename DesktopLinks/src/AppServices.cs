/*
 * Groups the data directory, configuration, store and per-app services that are created once and
 * passed around as one object. The delegate properties are replaceable hooks that start as no-ops,
 * or return empty or null. ResolveDataDirectory picks the storage location from command-line
 * arguments, a portable marker file, or the user profile.
 */
using DesktopLinks.Core.Model;
using DesktopLinks.Core.Persistence;
using DesktopLinks.Info;
using DesktopLinks.Interop;
using DesktopLinks.ViewModels;

namespace DesktopLinks;

internal sealed class AppServices
{
    public AppServices(string dataDirectory, AppConfig config, ConfigStore store)
    {
        DataDirectory = dataDirectory;
        Config = config;
        Store = store;
        Shortcuts = new ShortcutStore(dataDirectory);
        Icons = new IconLoader();
        Clock = new ClockService();
        Weather = new WeatherService(dataDirectory);
    }

    public string DataDirectory { get; }
    public AppConfig Config { get; }
    public ConfigStore Store { get; }
    public ShortcutStore Shortcuts { get; }
    public IconLoader Icons { get; }
    public ClockService Clock { get; }
    public WeatherService Weather { get; }
    public string AutostartCommand { get; init; } = "";

    /// <summary>
    /// Each hook defaults to doing nothing, so invoking it before it is reassigned is harmless.
    /// </summary>
    public Action RequestSave { get; set; } = () => { };
    public Action<WidgetKind> CreateWidget { get; set; } = _ => { };
    public Action CreateTemplate { get; set; } = () => { };
    public Action<WidgetViewModel> ConfigureWidget { get; set; } = _ => { };
    public Action<WidgetViewModel> ToggleSelection { get; set; } = _ => { };
    public Action SelectAll { get; set; } = () => { };
    public Action<WidgetViewModel> RecreateWindow { get; set; } = _ => { };
    public Action ClearSelection { get; set; } = () => { };
    public Action<WidgetViewModel> DeleteWidget { get; set; } = _ => { };
    public Action<WidgetViewModel> EditAppearance { get; set; } = _ => { };
    public Action OpenSettings { get; set; } = () => { };
    /// <summary>
    /// The default widget list is empty, and PickFolder returns null, meaning no folder was chosen.
    /// </summary>
    public Func<IReadOnlyList<WidgetViewModel>> Widgets { get; set; } = () => [];
    public Func<WidgetViewModel, string, string?> PickFolder { get; set; } = (_, _) => null;

    public static string ResolveDataDirectory(string[] args)
    {
        // For example, args ["--data", "D:\\x"] gives index 0; since 1 < 2, the result is the full
        // path of D:\x. A relative value resolves against the current directory, and a trailing
        // "--data" with no value is ignored.
        int index = Array.IndexOf(args, "--data");
        if (index >= 0 && index + 1 < args.Length)
        {
            return Path.GetFullPath(args[index + 1]);
        }

        // A marker file beside the executable keeps the data in a "data" subfolder there.
        if (File.Exists(Path.Combine(AppContext.BaseDirectory, "DesktopLinks.portable")))
        {
            return Path.Combine(AppContext.BaseDirectory, "data");
        }

        // The fallback is a DesktopLinks folder under the roaming application data folder.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DesktopLinks");
    }
}
