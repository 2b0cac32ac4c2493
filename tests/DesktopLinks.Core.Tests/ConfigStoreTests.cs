/*
 * Exercises ConfigStore in a fresh temporary folder for each test. A full save and load must
 * round-trip, and a missing file yields an empty config. A damaged file is moved aside and
 * replaced from config.bak.json, or by a new config if that backup cannot be read. A file from a
 * newer version makes Load throw without touching the disk. The store's Notice carries the German
 * message shown after a recovery and stays null otherwise, and tests that need a backup create it
 * with BackupCurrent after Save.
 */
using System.Text.Json;
using DesktopLinks.Core.Layout;
using DesktopLinks.Core.Model;
using DesktopLinks.Core.Persistence;

namespace DesktopLinks.Core.Tests;

public sealed class ConfigStoreTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own empty folder,
    /// which Dispose removes again.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("desktoplinks-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private string ConfigPath => Path.Combine(_folder, "config.json");

    /// <summary>
    /// Sets many optional members, including per-arrangement layouts, folder badges and clock,
    /// calendar and weather settings, so a round trip that drops one of them shows up as a
    /// difference.
    /// </summary>
    private static AppConfig FullConfig()
    {
        // Placement is a record, so the second Layouts entry is a copy with X = 99, while
        // Placement and the first entry share this instance.
        var placement = new Placement { Monitor = "DISPLAY1", Anchor = Anchor.BottomRight, X = 12.5, Y = 40 };
        return new AppConfig
        {
            Settings = new AppSettings { SingleClickLaunch = true, DefaultAppearance = new Appearance { Background = "#80112233", Blur = true } },
            Widgets =
            [
                new WidgetNode
                {
                    Kind = WidgetKind.Links, Title = "Desktop", Width = 460, Height = 320, Placement = placement,
                    Appearance = new Appearance { Foreground = "#FF101418", TitleForeground = "#FFFACC15", IconSize = 64, Accent = "#FF60A5FA" },
                    Items =
                    [
                        new LinkItem { Kind = LinkKind.Path, Name = "Projekte", Target = "/home/user/Projekte", Badge = "wichtig" },
                        new LinkItem { Kind = LinkKind.ShortcutFile, Name = "Editor", Target = Path.Combine("links", "Editor-1234abcd.lnk") },
                        new LinkItem { Kind = LinkKind.Url, Name = "example.org", Target = "https://example.org/" },
                    ],
                    Icon = "favorit", Collapsed = true,
                    Layouts = new() { ["A@0,0,1920x1080"] = placement, ["B@0,0,2560x1440"] = placement with { X = 99 } },
                },
                new WidgetNode { Kind = WidgetKind.Links, Title = "Downloads", Folder = "/home/user/Downloads", Mode = WidgetMode.Fullscreen, FolderBadges = new() { ["a.txt"] = "erledigt" } },
                new WidgetNode { Kind = WidgetKind.Clock, Header = HeaderMode.Minimal, Clock = new ClockSettings { Face = ClockFace.Analog, Seconds = true, Date = true, Hour12 = false, TimeZone = "Europe/Berlin" } },
                new WidgetNode { Kind = WidgetKind.Calendar, Calendar = new CalendarSettings { WeekNumbers = true } },
                new WidgetNode { Kind = WidgetKind.Weather, Weather = new WeatherSettings { Place = "Berlin", Region = "Land Berlin, Deutschland", Latitude = 52.5244, Longitude = 13.4105, Unit = TemperatureUnit.Fahrenheit } },
            ],
        };
    }

    [Fact]
    public void SavedConfigComesBackWhole()
    {
        // The subfolder does not exist yet, so Save has to create it.
        var store = new ConfigStore(Path.Combine(_folder, "neu"));
        var config = FullConfig();

        store.Save(config);
        var loaded = store.Load();

        // Comparing the serialised text checks every stored value without relying on how the model
        // types define equality.
        Assert.Equal(JsonSerializer.Serialize(config), JsonSerializer.Serialize(loaded));
        Assert.Null(store.Notice);
        // Only config.json may remain, so saving leaves no temporary or backup file behind.
        Assert.Equal(new[] { "config.json" }, Directory.GetFiles(Path.Combine(_folder, "neu")).Select(Path.GetFileName));
        // Enums are stored as numbers, and HasPlace is not stored.
        var text = File.ReadAllText(Path.Combine(_folder, "neu", "config.json"));
        Assert.Contains("\"Kind\": 3", text);
        Assert.DoesNotContain("HasPlace", text);
        // HasPlace is absent from the file yet true after loading, so it is worked out from other
        // stored weather data.
        Assert.True(loaded.Widgets[4].Weather!.HasPlace);
    }

    [Fact]
    public void NoFileGivesANewConfig()
    {
        var store = new ConfigStore(_folder);

        // Load on a missing file returns a new config at the current version instead of failing,
        // and BackupCurrent then has nothing to copy.
        var config = store.Load();
        store.BackupCurrent();

        Assert.Empty(config.Widgets);
        Assert.Equal(AppConfig.CurrentVersion, config.Version);
        Assert.Null(store.Notice);
        Assert.Empty(Directory.GetFiles(_folder));
    }

    /// <summary>
    /// Three kinds of damage: truncated JSON, Widgets set to null, and Version given as a string
    /// instead of a number.
    /// </summary>
    [Theory]
    [InlineData("{ \"Widgets\": [ { \"Title\": ")]
    [InlineData("{ \"Widgets\": null }")]
    [InlineData("{ \"Version\": \"1\", \"Widgets\": [] }")]
    public void DamagedFileIsSetAsideAndTheBackupLoaded(string damaged)
    {
        var store = new ConfigStore(_folder);
        store.Save(FullConfig());
        // Copies the saved file to config.bak.json before config.json is overwritten with damaged
        // text.
        store.BackupCurrent();
        File.WriteAllText(ConfigPath, damaged);

        var config = store.Load();

        Assert.Equal(5, config.Widgets.Count);
        Assert.Contains("Sicherung wurde geladen", store.Notice);
        // The damaged text is kept unchanged in a config.damaged-*.json file, and config.json is
        // rewritten with the backup's content.
        var aside = Assert.Single(Directory.GetFiles(_folder, "config.damaged-*.json"));
        Assert.Equal(damaged, File.ReadAllText(aside));
        Assert.Equal(File.ReadAllText(Path.Combine(_folder, "config.bak.json")), File.ReadAllText(ConfigPath));
    }

    [Fact]
    public void DamagedFileWithoutReadableBackupStartsAnew()
    {
        var store = new ConfigStore(_folder);
        File.WriteAllText(ConfigPath, "{");
        // A JSON array is valid JSON but not a config object, so the backup counts as unreadable
        // and Load falls back to an empty config.
        File.WriteAllText(Path.Combine(_folder, "config.bak.json"), "[]");

        var config = store.Load();

        Assert.Empty(config.Widgets);
        Assert.Contains("keine lesbare Sicherung", store.Notice);
        Assert.Single(Directory.GetFiles(_folder, "config.damaged-*.json"));
    }

    /// <summary>
    /// Version 99 with Widgets as a string still gets the newer-version error, so the version is
    /// judged before the rest of the file is read.
    /// </summary>
    [Theory]
    [InlineData("{ \"Version\": 2, \"Widgets\": [] }")]
    [InlineData("{ \"Version\": 99, \"Widgets\": \"ein neues Format\" }")]
    public void NewerVersionIsRefusedAndLeftAlone(string newer)
    {
        File.WriteAllText(ConfigPath, newer);
        var store = new ConfigStore(_folder);

        var refused = Assert.Throws<NotSupportedException>(() => store.Load());

        Assert.Contains("neueren Version", refused.Message);
        // The refused file stays as it was, and nothing is set aside next to it.
        Assert.Equal(newer, File.ReadAllText(ConfigPath));
        Assert.Single(Directory.GetFiles(_folder));
    }
}
