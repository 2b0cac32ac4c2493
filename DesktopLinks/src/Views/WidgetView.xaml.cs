using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DesktopLinks.Core.Info;
using DesktopLinks.Interop;
using DesktopLinks.ViewModels;

namespace DesktopLinks.Views;

/// <summary>What a widget window shows: the frame, the header with its menu, and the body.
/// The window itself handles the events raised from the header.</summary>
public partial class WidgetView : UserControl
{
    public WidgetView() => InitializeComponent();

    /// <summary>The left button went down on the header: the window drags itself.</summary>
    public event EventHandler? HeaderDragStarted;

    /// <summary>The header was pressed with the select modifier held.</summary>
    public event EventHandler? SelectionToggleRequested;

    private WidgetViewModel? Widget => DataContext as WidgetViewModel;

    private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The toggle comes first, so the drag that follows sees the new selection.
        if (Native.SelectModifierDown)
            SelectionToggleRequested?.Invoke(this, EventArgs.Empty);
        HeaderDragStarted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>An entry of the Symbol menu sets the widget's icon; "Kein Symbol" removes it.</summary>
    private void IconMenu_Click(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is MenuItem { DataContext: BadgeOption icon })
            Widget?.SetIcon(icon);
    }

    // --- Tiles: open, drag, drop, and their menu.

    /// <summary>What a tile drag carries: the widget it comes from and the item.</summary>
    private sealed record DraggedItem(WidgetViewModel Source, ItemViewModel Item);

    private ItemViewModel? _pressed;
    private Point _pressPoint;
    private int _pressCount;

    private static ItemViewModel ItemOf(object sender) => (ItemViewModel)((FrameworkElement)sender).DataContext;

    private void Tile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var item = ItemOf(sender);
        if (item.Renaming)
            return;
        _pressed = item;
        _pressPoint = e.GetPosition(this);
        _pressCount = e.ClickCount;
        // A double click opens, unless the single click already did; either way it goes no further.
        if (e.ClickCount == 2)
        {
            if (Widget is { SingleClickLaunch: false } widget)
                widget.Open(item);
            e.Handled = true;
        }
    }

    private void Tile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // The setting is read at the click, so a change in the settings counts at once.
        if (ItemOf(sender) == _pressed && _pressCount == 1 && Widget is { SingleClickLaunch: true } widget)
            widget.Open(_pressed);
        _pressed = null;
    }

    private void Tile_MouseMove(object sender, MouseEventArgs e)
    {
        var item = ItemOf(sender);
        if (item != _pressed || e.LeftButton != MouseButtonState.Pressed || Widget is not { } source)
            return;
        var moved = e.GetPosition(this) - _pressPoint;
        if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            return;

        // A drag is no click: the button comes up somewhere else.
        _pressed = null;
        item.IsDragging = true;
        try
        {
            DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(typeof(DraggedItem), new DraggedItem(source, item)), DragDropEffects.Move);
        }
        finally
        {
            item.IsDragging = false;
        }
    }

    private void Body_DragOver(object sender, DragEventArgs e)
    {
        // A folder shows its content; nothing can be dropped into the list. Files and text are
        // linked where the source allows it, else copied: a text selection allows no link.
        e.Effects = Widget is not { IsFolder: false } ? DragDropEffects.None
            : e.Data.GetDataPresent(typeof(DraggedItem)) ? DragDropEffects.Move
            : e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.UnicodeText)
                ? (e.AllowedEffects.HasFlag(DragDropEffects.Link) ? DragDropEffects.Link : DragDropEffects.Copy)
            : DragDropEffects.None;
        e.Handled = true;
    }

    private void Body_Drop(object sender, DragEventArgs e)
    {
        if (Widget is not { } widget)
            return;
        var index = DropIndex(e);
        if (e.Data.GetData(typeof(DraggedItem)) is DraggedItem dragged)
            widget.TakeItem(dragged.Source, dragged.Item, index);
        else if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            widget.AddPaths(paths, index);
        else if (e.Data.GetData(DataFormats.UnicodeText) is string text)
            widget.AddUrl(text, index);
        e.Handled = true;
    }

    /// <summary>The gap under the mouse: before or after the tile under it, past the last tile elsewhere.</summary>
    private int DropIndex(DragEventArgs e)
    {
        for (var i = 0; i < Tiles.Items.Count; i++)
        {
            if (Tiles.ItemContainerGenerator.ContainerFromIndex(i) is not FrameworkElement tile)
                continue;
            var point = e.GetPosition(tile);
            if (point.X >= 0 && point.Y >= 0 && point.X < tile.ActualWidth && point.Y < tile.ActualHeight)
                return point.X < tile.ActualWidth / 2 ? i : i + 1;
        }
        return Tiles.Items.Count;
    }

    /// <summary>A double click on the free space of a folder opens the folder.</summary>
    private void Body_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ClickCount == 2 && Widget is { IsFolder: true } widget)
            widget.OpenFolderCommand.Execute(null);
    }

    private void OpenItem_Click(object sender, RoutedEventArgs e) => Widget?.Open(ItemOf(sender));

    private void ShowLocation_Click(object sender, RoutedEventArgs e) => Widget?.ShowLocation(ItemOf(sender));

    private void RemoveItem_Click(object sender, RoutedEventArgs e) => Widget?.Remove(ItemOf(sender));

    /// <summary>An entry of the Markierung menu sets the item's badge; "Keine Markierung" removes it.</summary>
    private void BadgeMenu_Click(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is MenuItem { DataContext: BadgeOption badge })
            Widget?.SetItemBadge(ItemOf(sender), badge);
    }

    // --- Weather: as many forecast days as fit beside or under the current report.

    private void Weather_Layout(object sender, RoutedEventArgs e)
    {
        // Comes from the report grid or from its current block, the grid's first child.
        var report = sender as Grid ?? (Grid)((FrameworkElement)sender).Parent;
        if (report.DataContext is not WeatherViewModel weather || report.Children[0] is not FrameworkElement current)
            return;
        var wide = report.ActualWidth >= report.ActualHeight;
        var days = wide
            ? ForecastLayout.Days(report.ActualWidth - current.ActualWidth, ForecastLayout.ColumnWidth, weather.AvailableDays)
            : ForecastLayout.Days(report.ActualHeight - current.ActualHeight, ForecastLayout.RowHeight, weather.AvailableDays);
        weather.SetLayout(wide, days);
    }

    // --- Renaming in place: Enter or leaving the box commits, Esc cancels.

    private void RenameBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is not true || sender is not TextBox { DataContext: IRenamable target } box)
            return;
        box.Text = target.DisplayName;
        // The widget may not be the active window, as after a menu; typing needs it to be.
        Window.GetWindow(box)?.Activate();
        box.Focus();
        box.SelectAll();
    }

    private void RenameBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (sender is not TextBox { DataContext: IRenamable target } box)
            return;
        if (e.Key == Key.Enter)
            Commit(box, target);
        else if (e.Key == Key.Escape)
            target.Renaming = false;
        else
            return;
        e.Handled = true;
    }

    private void RenameBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (sender is TextBox { DataContext: IRenamable target } box)
            Commit(box, target);
    }

    /// <summary>A blank name keeps the old one.</summary>
    private static void Commit(TextBox box, IRenamable target)
    {
        // Esc has already ended the edit; the focus change it causes commits nothing.
        if (!target.Renaming)
            return;
        var name = box.Text.Trim();
        if (name.Length > 0)
            target.DisplayName = name;
        target.Renaming = false;
    }
}
