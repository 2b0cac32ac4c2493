/*
 * Wraps one LinkItem for display. The constructor copies its name and badge, resolves the target
 * and, except for URL links, requests an icon whose callback fills Icon, IconFailed and IsMissing.
 * Later edits flow back into the model: a name change writes Model.Name and requests a save, and
 * SetBadge writes Model.Badge but saves only outside the folder basket. IsFolderEntry is fixed at
 * construction and turns renaming off.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopLinks.Core.Info;
using DesktopLinks.Core.Links;
using DesktopLinks.Core.Model;

namespace DesktopLinks.ViewModels;

/// <summary>Wrapper um das Modell LinkItem inkl. Icon und Umbenennungs-Zustand.</summary>
public partial class ItemViewModel : ObservableObject, IRenamable
{
    private readonly AppServices _services;

    [ObservableProperty] private string _name;
    [ObservableProperty] private ImageSource? _icon;
    [ObservableProperty] private bool _iconFailed;
    [ObservableProperty] private bool _isMissing;
    [ObservableProperty] private bool _renaming;
    [ObservableProperty] private bool _isDragging;
    /// <summary>
    /// Changing the badge also raises a change notification for HasBadge, which is derived from it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasBadge))]
    private BadgeOption? _badge;

    internal ItemViewModel(LinkItem model, AppServices services, bool isFolderEntry = false)
    {
        Model = model;
        IsFolderEntry = isFolderEntry;
        _services = services;
        // Assigning the backing field rather than Name keeps OnNameChanged from firing, so
        // building the view model never requests a save.
        _name = model.Name;
        _badge = BadgeCatalog.Find(model.Badge);
        Target = LinkFactory.ResolveTarget(model, services.DataDirectory);

        // URL links skip the icon lookup and are marked as failed right away.
        if (model.Kind == LinkKind.Url)
        {
            IconFailed = true;
            return;
        }
        services.Icons.Load(Target, true, (icon, exists) =>
        {
            Icon = icon;
            IconFailed = icon is null;
            IsMissing = !exists;
        });
    }

    public LinkItem Model { get; }
    public string Target { get; }
    public string FallbackGlyph => Model.Kind == LinkKind.Url ? "\uE774" : "\uE8A5";
    public bool HasLocation => Model.Kind == LinkKind.Path;
    public string ToolTip => Model.Kind == LinkKind.ShortcutFile ? "Verknüpfung" : Target;
    public bool HasBadge => Badge is not null;

    /// <summary>true für die Zuordnung im Ordner-Korb – Umbenennen bleibt dort aus.</summary>
    public bool IsFolderEntry { get; }

    string IRenamable.DisplayName { get => Name; set => Name = value; }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void BeginRename() => Renaming = true;

    /// <summary>Setzt die Farbmarkierung (null = keine) – im Ordner-Korb ohne Speichern.</summary>
    public void SetBadge(BadgeOption? badge)
    {
        // A badge without a key counts as no badge, so both cases end up as null in the model.
        if (badge?.Key is null)
            badge = null;
        // An unchanged key returns early, raising no notification and requesting no save.
        if (Model.Badge == badge?.Key)
            return;
        Model.Badge = badge?.Key;
        Badge = badge;
        if(!IsFolderEntry)
            _services.RequestSave();
    }

    public bool CanEdit => !IsFolderEntry;

    partial void OnNameChanged(string value)
    {
        // An equal name, e.g. when a rename ends with the old text, neither touches the model nor
        // requests a save.
        if (Model.Name == value)
            return;
        Model.Name = value;
        _services.RequestSave();
    }
}
