using System.Text.Json;
using DesktopLinks.Core.Model;

namespace DesktopLinks.Core.Persistence;

/// <summary>
/// config.json in the data folder, with config.bak.json as the last copy that could be read.
/// Enums are stored as numbers, so members keep their order (see WidgetKind).
/// </summary>
public sealed class ConfigStore(string dataDirectory)
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    private readonly string _path = Path.Combine(dataDirectory, "config.json");
    private readonly string _backup = Path.Combine(dataDirectory, "config.bak.json");

    /// <summary>What the last Load had to repair, in German for the user; null when nothing.</summary>
    public string? Notice { get; private set; }

    /// <summary>
    /// The stored config; a new one when there is none. A damaged file is kept aside and the
    /// backup takes its place. Throws NotSupportedException for a file of a newer DesktopLinks,
    /// which stays untouched.
    /// </summary>
    public AppConfig Load()
    {
        Notice = null;
        if (!File.Exists(_path))
            return new AppConfig();
        if (Read(_path) is { } config)
            return config;

        var aside = Path.Combine(dataDirectory, $"config.damaged-{DateTime.Now:yyyyMMdd-HHmmss}.json");
        File.Move(_path, aside, overwrite: true);
        var damaged = $"Die Konfiguration war beschädigt und wurde als «{Path.GetFileName(aside)}» beiseitegelegt. ";
        if (File.Exists(_backup) && Read(_backup) is { } backup)
        {
            File.Copy(_backup, _path);
            Notice = damaged + "Die letzte Sicherung wurde geladen.";
            return backup;
        }

        Notice = damaged + "Es gab keine lesbare Sicherung; DesktopLinks beginnt neu.";
        return new AppConfig();
    }

    /// <summary>Copies config.json over the backup, when there is a config.json.</summary>
    public void BackupCurrent()
    {
        if (File.Exists(_path))
            File.Copy(_path, _backup, overwrite: true);
    }

    /// <summary>Writes a temporary file and then replaces config.json with it, so a crash never leaves half a file.</summary>
    public void Save(AppConfig config)
    {
        Directory.CreateDirectory(dataDirectory);
        var temporary = _path + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(config, Options));
        File.Move(temporary, _path, overwrite: true);
    }

    /// <summary>The config in the file, or null when it is not one.</summary>
    private static AppConfig? Read(string path)
    {
        var json = File.ReadAllText(path);
        try
        {
            // The version is looked at before the whole file is read, so a newer format that this
            // build cannot read is refused rather than taken for damage.
            using (var document = JsonDocument.Parse(json))
            {
                if (document.RootElement.ValueKind == JsonValueKind.Object
                    && document.RootElement.TryGetProperty(nameof(AppConfig.Version), out var version)
                    && version.ValueKind == JsonValueKind.Number
                    && version.TryGetInt32(out var number) && number > AppConfig.CurrentVersion)
                {
                    throw new NotSupportedException(
                        $"Der Datenordner «{Path.GetDirectoryName(path)}» gehört zu einer neueren Version von DesktopLinks. Bitte diese Version verwenden.");
                }
            }

            // "null", or a file with its lists set to null, is not a config either.
            return JsonSerializer.Deserialize<AppConfig>(json, Options) is { Widgets: not null, Settings: not null } config
                ? config
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
