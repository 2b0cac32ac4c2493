using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
