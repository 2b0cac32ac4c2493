using System.Windows;
using DesktopLinks.ViewModels;

namespace DesktopLinks.Views;

/// <summary>The appearance editor of one widget; changes show on the widget as they are made.</summary>
internal partial class AppearanceWindow : Window
{
    internal AppearanceWindow(AppearanceViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
