using System.Windows;
using DesktopLinks.ViewModels;

namespace DesktopLinks.Views;

/// <summary>The program's settings, opened from the tray icon or a widget's menu.</summary>
internal partial class SettingsWindow : Window
{
    internal SettingsWindow(SettingsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
