using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopLinks.Core.Layout;
using DesktopLinks.Core.Links;
using DesktopLinks.Core.Model;
using DesktopLinks.Interop;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace DesktopLinks.ViewModels;

/// <summary>Eine Widget-Fläche auf dem Desktop.</summary>
public partial class WidgetViewModel : ObservableObject, IRenamable
{
    private readonly AppServices _services;
    [ObservableProperty] private string _title;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Expanded))] private bool _collapsed;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ToggleCollapseCommand))] private bool _fullscreen;
    [ObservableProperty] private bool _renaming;
    [ObservableProperty] private Brush _background = Brushes.Transparent;
    [ObservableProperty] private Brush _foreground = Brushes.White;
    [ObservableProperty] private Brush _titleForeground = Brushes.White;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(TileWidth), nameof(TileHeight), nameof(GlyphSize), nameof(BadgeSize))] private double _iconSize = 48;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasIcon))] private BadgeOption? _icon;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectLabel), nameof(SelectionStatus))] private bool _isSelected;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsFolder), nameof(EmptyText), nameof(FolderHint)), NotifyCanExecuteChangedFor(nameof(ClearFolderCommand), nameof(OpenFolderCommand))]
    private string? _folder;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(EmptyText))]
    private bool _folderUnreachable;
    private FileSystemWatcher? _watcher;
    private DispatcherTimer? _reloadTimer;
    private DispatcherTimer? _retryTimer;
    private int _folderVersion;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowHeader))] private bool _minimalHeader;
    [ObservableProperty] private Brush _accent = Brushes.Orange;

    /// <summary>Die angezeigten Einträge: Verknüpfungen oder der Inhalt des Ordners.</summary>
    public ObservableCollection<ItemViewModel> Items { get; } = [];

    internal WidgetViewModel(WidgetNode model, AppServices services)
    {
        Model = model;
        _services = services;
        _title = model.Title;
        _icon = BadgeCatalog.Find(model.Icon);
        // Fullscreen only applies to link lists. Collapsed also requires that the widget is not
        // fullscreen. A minimal header only applies to other kinds. The backing fields are set
        // directly so the change handlers do not write back to the model or save during
        // construction.
        _fullscreen = model.Mode == WidgetMode.Fullscreen && model.Kind == WidgetKind.Links;
        _collapsed = model.Collapsed && !_fullscreen && model.Kind == WidgetKind.Links;
        _minimalHeader = model.Header == HeaderMode.Minimal && model.Kind != WidgetKind.Links;
        RefreshAppearance();
        // IsEmpty is computed from the count, so every collection change has to announce it.
        Items.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsEmpty));
        if (IsLinks)
        {
            ShowContent();
            return;
        }
        CreateContent();
    }

    /// <summary>Das gespeicherte Modell der Fläche.</summary>
    public WidgetNode Model { get; }

    /// <summary>Breite einer Kachel.</summary>
    public double TileWidth => IconSize + 52;
    /// <summary>Höhe einer Kachel.</summary>
    public double TileHeight => IconSize + 48;
    /// <summary>Schriftgröße des Symbols im Kachelkörper.</summary>
    public double GlyphSize => IconSize * 0.7;
    /// <summary>Kantenlänge des Programmsymbols.</summary>
    public double BadgeSize => Math.Max(14, IconSize * 0.46);
    public bool Expanded => !Collapsed;
    public bool IsEmpty => Items.Count == 0;
    // Ob ein einzelner Klick einen Eintrag startet; aus den Einstellungen.
    public bool SingleClickLaunch => _services.Config.Settings.SingleClickLaunch;
    /// <summary>Umbenennen ändert den Titel der Fläche.</summary>
    string IRenamable.DisplayName { get => Title; set => Title = value; }
    [RelayCommand(CanExecute = nameof(CanCollapse))] private void ToggleCollapse() => Collapsed = !Collapsed;
    /// <summary>
    /// Collapsing is only possible for link lists that are not fullscreen. Changes to Fullscreen
    /// refresh this check.
    /// </summary>
    private bool CanCollapse() => !Fullscreen && IsLinks;
    [RelayCommand] private void ToggleFullscreen() => Fullscreen = !Fullscreen;
    /// <summary>Beschriftung des Auswahl-Umschalters; sie sagt, was der Klick bewirkt.</summary>
    public string SelectLabel => IsSelected ? "Markierung entfernen" : "Markieren";
    /// <summary>Anzeige in der Titelzeile; leer, solange nichts markiert ist.</summary>
    public string SelectionStatus => IsSelected ? "markiert" : "";
    [RelayCommand] private void ToggleSelect() => _services.ToggleSelection(this);
    [RelayCommand] private void SelectAll() => _services.SelectAll();
    [RelayCommand] private void ClearSelection() => _services.ClearSelection();
    [RelayCommand] private void BeginRename() => Renaming = true;
    [RelayCommand] private void NewWidget(WidgetKind kind) => _services.CreateWidget(kind);
    [RelayCommand] private void Delete() => _services.DeleteWidget(this);
    [RelayCommand] private void EditAppearance() => _services.EditAppearance(this);
    [RelayCommand] private void OpenSettings() => _services.OpenSettings();
    /// <summary>Das eigene Symbol der Fläche, gewählt über ihr Kontextmenü.</summary>
    public bool HasIcon => Icon is not null;

    /// <summary>Setzt das Symbol der Fläche; <see langword="null"/> entfernt es.</summary>
    public void SetIcon(BadgeOption? icon)
    {
        // An option without a key counts as removing the icon.
        if (icon?.Key is null) icon = null;
        // An unchanged icon causes no save.
        if (Model.Icon == icon?.Key) return;
        Model.Icon = icon?.Key;
        Icon = icon;
        _services.RequestSave();
    }

    /// <summary>Übernimmt eine neue Gestaltung und speichert sie.</summary>
    public void SetAppearance(Appearance appearance)
    {
        // This is compared before the model is replaced, because afterwards the old value is gone.
        var recreate = appearance.Blur != Model.Appearance.Blur;
        Model.Appearance = appearance;
        RefreshAppearance();
        _services.RequestSave();
        // Eine geänderte Unschärfe braucht ein neu erzeugtes Fenster.
        if (recreate) _services.RecreateWindow(this);
    }

    /// <summary>Ein eingefrorener Pinsel der Farbe.</summary>
    private static Brush Frozen(System.Windows.Media.Color color) { var brush = new SolidColorBrush(color); brush.Freeze(); return brush; }
    /// <summary>Unschärfe ist gewünscht und verfügbar.</summary>
    public bool Blur => Model.Appearance.Blur && !BlurUnavailable;
    /// <summary>Die gespeicherte Farbe hinter dem Inhalt, von der die Berechnung ausgeht.</summary>
    public System.Windows.Media.Color Tint { get; private set; }
    public bool BlurUnavailable { get; private set; }
    /// <summary>
    /// Once blur is unavailable, Blur stays false and the background becomes an opaque brush.
    /// </summary>
    public void ReportBlurUnavailable() { BlurUnavailable = true; RefreshAppearance(); }

    private void RefreshAppearance()
    {
        var appearance = Model.Appearance;
        // An unparsable colour falls back to the default Appearance background.
        if (!Argb.TryParse(appearance.Background, out var background)) Argb.TryParse(new Appearance().Background, out background);
        Tint = System.Windows.Media.Color.FromArgb(background.A, background.R, background.G, background.B);
        // With blur the brush is transparent. Otherwise alpha is raised to at least 1, so the
        // background is never fully transparent. Tint keeps the stored alpha.
        Background = Blur ? Brushes.Transparent : Frozen(System.Windows.Media.Color.FromArgb(Math.Max(background.A, (byte)1), background.R, background.G, background.B));
        OnPropertyChanged(nameof(Tint));
        if (!Argb.TryParse(appearance.Foreground, out var foreground)) foreground = new Argb(255, 255, 255, 255);
        Foreground = Frozen(System.Windows.Media.Color.FromArgb(foreground.A, foreground.R, foreground.G, foreground.B));
        // Without its own colour, the title uses the foreground colour.
        if (!Argb.TryParse(appearance.TitleForeground, out var title)) title = foreground;
        TitleForeground = Frozen(System.Windows.Media.Color.FromArgb(title.A, title.R, title.G, title.B));
        // The size is kept between 16 and 256. At 48 a tile is 100 × 96, the glyph is 33.6 and the
        // badge is 22.08. At 16 the badge stays at 14.
        IconSize = Math.Clamp(appearance.IconSize, 16, 256);
        if (!Argb.TryParse(appearance.Accent, out var accent)) Argb.TryParse("#FFF0A441", out accent);
        Accent = Frozen(System.Windows.Media.Color.FromArgb(accent.A, accent.R, accent.G, accent.B));
    }

    /// <summary>Fügt vorhandene Dateien und Ordner ab der Position <paramref name="index"/> ein.</summary>
    public void AddPaths(IEnumerable<string> paths, int index = int.MaxValue)
    {
        if (IsFolder) return; // der Ordner liefert den Inhalt
        foreach (var path in paths)
        {
            var directory = Directory.Exists(path);
            if (!directory && !File.Exists(path)) continue; // kein vorhandener Pfad
            // The index advances after each insert, so several dropped paths keep their order.
            // Three paths dropped at 2 land at 2, 3 and 4. Paths that no longer exist are skipped
            // without a message.
            try { index = Insert(LinkFactory.FromPath(path, directory, _services.Shortcuts.Import)!, index) + 1; }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            { Log.Write($"Hinzufügen von {path} fehlgeschlagen: {ex.Message}"); MessageBox.Show($"«{path}» konnte nicht hinzugefügt werden:\n{ex.Message}", "DesktopLinks", MessageBoxButton.OK, MessageBoxImage.Warning); }
        }
    }

    /// <summary>Fügt eine Internetadresse ein, sofern sich daraus eine Verknüpfung machen lässt;
    /// sonst bleibt die Liste unverändert. Gibt zurück, ob die Adresse eingetragen wurde.</summary>
    public bool AddUrl(string? url, int index = int.MaxValue)
    {
        if (IsFolder || LinkFactory.FromUrl(url) is not { } item) return false;
        Insert(item, index);
        return true;
    }

    private int Insert(LinkItem item, int index)
    {
        // int.MaxValue appends, and negative values insert at the front. Model.Items and Items are
        // changed at the same index so the two lists stay parallel.
        index = Math.Clamp(index, 0, Items.Count);
        Model.Items.Insert(index, item);
        Items.Insert(index, new ItemViewModel(item, _services));
        _services.RequestSave();
        return index;
    }

    /// <summary>Verschiebt einen Eintrag dieser oder einer anderen Liste an die Stelle <paramref name="index"/>.</summary>
    public void TakeItem(WidgetViewModel source, ItemViewModel item, int index)
    {
        if (IsFolder) return; // der Ordner zeigt den Inhalt, nicht ein gezogenes Objekt an
        // An entry dragged out of a folder is added here as a file link copy. The folder itself is
        // not changed.
        if (source.IsFolder) { Insert(new LinkItem { Kind = LinkKind.Path, Name = item.Name, Target = item.Target, Badge = item.Model.Badge }, index); return; }
        if (ReferenceEquals(source, this))
        {
            var from = Items.IndexOf(item);
            if (from < 0) return;
            // The model list is reordered first. The position it ends up at is then applied to
            // Items, so both lists keep the same order.
            var to = ListOrder.Move(Model.Items, from, index);
            if (to == from) return;
            Items.Move(from, to);
        }
        else
        {
            // If the item is not in the source list, nothing is moved. The index is clamped
            // against this list after the removal from the source.
            if (!source.Items.Remove(item)) return;
            source.Model.Items.Remove(item.Model);
            index = Math.Clamp(index, 0, Items.Count);
            Model.Items.Insert(index, item.Model);
            Items.Insert(index, item);
        }
        _services.RequestSave();
    }

    /// <summary>Entfernt eine Verknüpfung, bei einer Verknüpfungsdatei auch deren Kopie im Datenordner.</summary>
    public void Remove(ItemViewModel item)
    {
        // Folder entries mirror the folder and cannot be removed one by one.
        if (item.IsFolderEntry) return; // Ordnerinhalt wird nicht entfernt
        Model.Items.Remove(item.Model);
        Items.Remove(item);
        // For a shortcut file, its copy is deleted after the entry has left both lists.
        if (item.Model.Kind == LinkKind.ShortcutFile) _services.Shortcuts.Delete(item.Model.Target);
        _services.RequestSave();
    }

    /// <summary>Startet einen Eintrag im Standardprogramm.</summary>
    public void Open(ItemViewModel item)
    {
        // Shell execute opens the target with its associated program. Failures are logged and
        // shown, never thrown.
        try { Process.Start(new ProcessStartInfo(item.Target) { UseShellExecute = true }); }
        catch (Exception ex) { Log.Write($"Öffnen von {item.Target} fehlgeschlagen: {ex.Message}"); MessageBox.Show($"«{item.Name}» konnte nicht geöffnet werden:\n{ex.Message}", "DesktopLinks", MessageBoxButton.OK, MessageBoxImage.Warning); }
    }

    /// <summary>Markiert einen vorhandenen Eintrag im Windows-Explorer.</summary>
    public void ShowLocation(ItemViewModel item)
    {
        if (item.HasLocation) Process.Start("explorer.exe", $"/select,\"{item.Target}\"");
    }

    // --- Ordner: das Widget zeigt seinen Inhalt und folgt Änderungen nach.

    /// <summary>Ob die Fläche einen überwachten Ordner zeigt.</summary>
    public bool IsFolder => Folder is not null;
    /// <summary>Tooltip des Körpers: der Pfad, und der Doppelklick öffnet ihn.</summary>
    public string? FolderHint => Folder is null ? null : Folder + "\nDoppelklick öffnet den Ordner";
    /// <summary>Leere-Liste-Zeile; bei einem Ordner meldet sie einen unerreichbaren Ordner.</summary>
    public string EmptyText => !IsFolder ? "Ordner, Dateien oder Verknüpfungen hierher ziehen"
        : FolderUnreachable ? "Ordner nicht erreichbar:\n" + Folder
        : "Dieser Ordner ist leer";

    [RelayCommand]
    private void ChooseFolder()
    {
        var folder = _services.PickFolder(this, Folder);
        if (folder is not null) SetFolder(folder);
    }

    [RelayCommand(CanExecute = nameof(IsFolder))] private void ClearFolder() => SetFolder(null);

    [RelayCommand(CanExecute = nameof(IsFolder))]
    private void OpenFolder()
    {
        var folder = Folder;
        // The folder may have disappeared since it was chosen. In that case nothing is started.
        if (folder is null || !Directory.Exists(folder)) return;
        Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
    }

    /// <summary>Wechselt in den Ordner-Modus mit dem gewählten Ordner, <see langword="null"/> leert ihn.</summary>
    public void SetFolder(string? folder)
    {
        // Folders are compared ignoring case, so choosing the same folder with different casing
        // does nothing.
        if (string.Equals(Model.Folder, folder, StringComparison.OrdinalIgnoreCase)) return;
        // Die Symbole der Einträge gehören zum bisherigen Ordner und entfallen mit ihm.
        if (Model.Folder is not null) Model.FolderBadges = null;
        Model.Folder = folder;
        _services.RequestSave();
        ShowContent();
    }

    /// <summary>Zeigt, was die Fläche enthält: ihre Verknüpfungen oder einen überwachten Ordner.</summary>
    private void ShowContent()
    {
        StopWatching();
        // Reading a folder is asynchronous. Bumping the version here makes any earlier read that
        // is still running discard its result, so it cannot overwrite the items just set.
        _folderVersion++;            // ein noch laufendes Lesen darf das frisch Gesetzte nicht ersetzen
        Items.Clear();
        FolderUnreachable = false;
        Folder = Model.Folder;
        if (Model.Folder is null) foreach (var item in Model.Items) Items.Add(new ItemViewModel(item, _services));
        else ReloadFolder();
    }

    /// <summary>Liest den überwachten Ordner neu; vorhandene Einträge werden weiterverwendet.</summary>
    private async void ReloadFolder()
    {
        // The path is copied into a local so the background read uses the value from the start of
        // this run.
        if (Model.Folder is not { } folder) return;
        // Jeder Lauf bekommt eine eigene Version; nur der jüngste darf sein Ergebnis anwenden.
        var version = ++_folderVersion;
        var content = await Task.Run(() => FolderReader.Read(folder)); // kann bei Netzlaufwerken dauern
        if (version != _folderVersion) return; // ein neuerer Lauf hat übernommen
        FolderUnreachable = !content.Reachable;
        if (content.Truncated) Log.Write($"{folder} hat mehr als {FolderReader.MaxEntries} Einträge; angezeigt werden die ersten {FolderReader.MaxEntries}.");
        // Existing view models are reused by target path, ignoring case, so a reload keeps their
        // state and only creates items for new entries.
        var known = Items.ToDictionary(item => item.Target, StringComparer.OrdinalIgnoreCase);
        var wanted = content.Entries.Select(entry => known.GetValueOrDefault(entry.Path) ?? CreateFolderItem(entry)).ToList();
        // Verschwundene Einträge entfernen.
        var keep = wanted.ToHashSet();
        // Items are removed back to front so the remaining indices stay valid while the loop runs.
        for (var i = Items.Count - 1; i >= 0; i--) if (!keep.Contains(Items[i])) Items.RemoveAt(i);
        // Die Reihenfolge des Ordners herstellen.
        for (var i = 0; i < wanted.Count; i++)
            if (i >= Items.Count || !ReferenceEquals(Items[i], wanted[i]))
            {
                // Once unwanted items are gone, each step moves or inserts one item so that
                // position i matches wanted[i]. For example, with Items [B, A] and wanted [A, B,
                // C], A moves to 0, B is already in place and C is inserted at 2.
                var from = Items.IndexOf(wanted[i]);
                if (from >= 0) Items.Move(from, i); else Items.Insert(i, wanted[i]);
            }
        // Erreichbar: überwachen, sonst später erneut versuchen.
        if (content.Reachable) StartWatching(folder);
        else RetryLater();
    }

    private ItemViewModel CreateFolderItem(FolderEntry entry)
        => new(new LinkItem { Kind = LinkKind.Path, Name = LinkFactory.DisplayName(entry.Path, entry.IsDirectory), Target = entry.Path, Badge = Model.FolderBadges?.GetValueOrDefault(Path.GetFileName(entry.Path)) }, _services, isFolderEntry: true);

    private void StartWatching(string folder)
    {
        _retryTimer?.Stop();
        // An existing watcher is kept, so reloads caused by its own events do not recreate it.
        if (_watcher is not null) return;
        try
        {
            _watcher = new FileSystemWatcher(folder) { NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName };
            _watcher.Created += OnFolderChanged;
            _watcher.Deleted += OnFolderChanged;
            _watcher.Renamed += OnFolderChanged;
            // Errors from the watcher, such as lost events, also cause a full reload, since the
            // folder contents are then unknown.
            _watcher.Error += OnFolderChanged;
            _watcher.EnableRaisingEvents = true;
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or UnauthorizedAccessException)
        {
            Log.Write($"Ordner {folder} kann nicht überwacht werden: {ex.Message}");
            // This releases a watcher that was only partly set up, so a later StartWatching can
            // try again.
            StopWatching();
        }
    }

    private void OnFolderChanged(object sender, EventArgs e)
    {
        // Der Watcher meldet aus einem Thread-Pool-Thread: in den UI-Thread wechseln.
        Application.Current?.Dispatcher.BeginInvoke(new Action(ScheduleReload));
    }

    /// <summary>Ein Speichervorgang schreibt seine Datei oft mehrfach; das Debounce fasst die
    /// Meldungen zu einem Neulesen zusammen.</summary>
    private void ScheduleReload()
    {
        if (_reloadTimer is null)
        {
            _reloadTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            // Stopping first makes one tick cause one reload. The next burst of change events
            // starts the timer again.
            _reloadTimer.Tick += (_, _) => { _reloadTimer.Stop(); ReloadFolder(); };
        }
        // Restarting the timer on every event means the folder is read 300 ms after the last
        // event. Three events within 100 ms give a single reload.
        _reloadTimer.Stop();
        _reloadTimer.Start();
    }

    /// <summary>Nicht erreichbarer Ordner: in Abständen erneut lesen, ohne Dialogschleifen;
    /// der Watcher übernimmt, sobald der Ordner wieder lesbar ist.</summary>
    private void RetryLater()
    {
        // The retry timer keeps firing every 15 s until a reachable read calls StartWatching,
        // which stops it.
        StopWatching();
        if (_retryTimer is null)
        {
            _retryTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
            _retryTimer.Tick += (_, _) => ReloadFolder();
        }
        _retryTimer.Start();
    }

    private void StopWatching()
    {
        _reloadTimer?.Stop();
        _retryTimer?.Stop();
        _watcher?.Dispose();
        _watcher = null;
    }

    /// <summary>Setzt das Symbol eines Eintrags; in einem Ordner merkt sich die Fläche das Symbol
    /// zum Dateinamen.</summary>
    public void SetItemBadge(ItemViewModel item, BadgeOption? badge)
    {
        item.SetBadge(badge);
        if (!item.IsFolderEntry) return;
        var name = Path.GetFileName(item.Target);
        // Badges are stored by file name, ignoring case. This lets them reattach when the folder
        // is read again.
        if (item.Model.Badge is { } key) (Model.FolderBadges ??= new(StringComparer.OrdinalIgnoreCase))[name] = key;
        else Model.FolderBadges?.Remove(name);
        _services.RequestSave();
    }

    /// <summary>Stoppt die Ordnerüberwachung und gibt den Inhalt frei.</summary>
    public void Shutdown()
    {
        StopWatching();
        _folderVersion++; // ein noch laufendes Lesen darf keinen Watcher mehr starten
        (Content as IDisposable)?.Dispose();
    }

    // --- Informationen: eine Fläche zeigt statt Verknüpfungen Uhr, Kalender oder Wetter.

    /// <summary>Was die Fläche zeigt; bestimmt Beschriftungen und den Körperinhalt.</summary>
    public WidgetKind Kind => Model.Kind;
    /// <summary>Die Fläche trägt eine Verknüpfungsliste.</summary>
    public bool IsLinks => Kind == WidgetKind.Links;
    public bool IsInfo => !IsLinks;
    public bool IsWeather => Kind == WidgetKind.Weather;
    /// <summary>Die Titelzeile ist sichtbar, außer in der minimalen Bauart.</summary>
    public bool ShowHeader => !MinimalHeader;
    /// <summary>Der Körperinhalt, je nach Widget-Art; null bei einer Verknüpfungsliste.</summary>
    public object? Content { get; private set; }
    /// <summary>Befehlsname der Einstellungen, je nach Art.</summary>
    public string ConfigureLabel => Kind switch
    {
        WidgetKind.Clock => "Uhr einstellen…",
        WidgetKind.Calendar => "Kalender einstellen…",
        WidgetKind.Weather => "Wetter einstellen…",
        _ => "",
    };

    /// <summary>Baut das ViewModel des Inhalts, je nach Art.</summary>
    private void CreateContent() => Content = Kind switch
        {
            WidgetKind.Clock => new ClockViewModel(this, Model.Clock ??= new ClockSettings(), _services),
            WidgetKind.Calendar => new CalendarViewModel(this, Model.Calendar ??= new CalendarSettings(), _services),
            WidgetKind.Weather => new WeatherViewModel(this, Model.Weather ??= new WeatherSettings(), _services),
            _ => null,
        };
    [RelayCommand] private void Configure() => _services.ConfigureWidget(this);
    [RelayCommand] private void RefreshWeather() => (Content as WeatherViewModel)?.Refresh();
    [RelayCommand] private void NewTemplate() => _services.CreateTemplate();

    /// <summary>Aufgerufen, wenn der Einstellungsdialog das Modell geändert hat: anwenden und sichern.</summary>
    public void InfoSettingsChanged()
    {
        _services.RequestSave();
        switch (Content)
        {
            case ClockViewModel clock: clock.SettingsChanged(); break;
            case CalendarViewModel calendar: calendar.SettingsChanged(); break;
            case WeatherViewModel weather: weather.SettingsChanged(); break;
        }
    }

    /// <summary>
    /// Title changes, including renames through IRenamable, go straight into the model and are
    /// saved.
    /// </summary>
    partial void OnTitleChanged(string value)
    {
        Model.Title = value;
        _services.RequestSave();
    }

    partial void OnCollapsedChanged(bool value)
    {
        Model.Collapsed = value;
        _services.RequestSave();
    }

    partial void OnFullscreenChanged(bool value)
    {
        Model.Mode = value ? WidgetMode.Fullscreen : WidgetMode.Normal;
        if (value)
        {
            // Entering fullscreen expands the widget and removes its selection. The collapse
            // handler saves as well.
            Collapsed = false;
            IsSelected = false;
        }
        _services.RequestSave();
    }

    partial void OnMinimalHeaderChanged(bool value)
    {
        var header = value ? HeaderMode.Minimal : HeaderMode.Full;
        // A header that is already stored causes no save.
        if (Model.Header == header) return;
        Model.Header = header;
        _services.RequestSave();
    }
}
