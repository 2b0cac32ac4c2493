using System.Windows;
using System.Windows.Controls;
using DesktopLinks.Core.Info;
using DesktopLinks.ViewModels;

namespace DesktopLinks.Views;

/// <summary>The settings of a clock, calendar or weather widget.</summary>
internal partial class InfoSettingsWindow : Window
{
    internal InfoSettingsWindow(InfoSettingsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>A click on a search result chooses that place.</summary>
    private void Place_Click(object sender, RoutedEventArgs e) =>
        ((InfoSettingsViewModel)DataContext).SelectPlace((WeatherPlace)((Button)sender).DataContext);
}
