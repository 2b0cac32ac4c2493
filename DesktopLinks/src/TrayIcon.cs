/*
 * Puts the app in the notification area. A context menu sends widget creation, the settings
 * window, opening the data folder and quitting to the WidgetManager or the exit callback. A left
 * click on the icon also opens settings. The icon stays visible until Dispose hides and releases
 * it.
 */
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace DesktopLinks;

internal sealed class TrayIcon : IDisposable
{
    private readonly NotifyIcon _icon;

    public TrayIcon(WidgetManager manager, string dataDirectory, Action exit)
    {
        var menu = new ContextMenuStrip();

        var create = new ToolStripMenuItem("Neues Widget");
        create.DropDownItems.Add("Verknüpfungen", null, (_, _) =>
            manager.CreateWidget(Core.Model.WidgetKind.Links));
        create.DropDownItems.Add("Uhr", null, (_, _) =>
            manager.CreateWidget(Core.Model.WidgetKind.Clock));
        create.DropDownItems.Add("Kalender", null, (_, _) =>
            manager.CreateWidget(Core.Model.WidgetKind.Calendar));
        create.DropDownItems.Add("Wetter", null, (_, _) =>
            manager.CreateWidget(Core.Model.WidgetKind.Weather));
        create.DropDownItems.Add(new ToolStripSeparator());
        create.DropDownItems.Add("Uhr mit Wetter und Kalender", null, (_, _) =>
            manager.CreateTemplate());
        menu.Items.Add(create);

        menu.Items.Add("Einstellungen…", null, (_, _) => manager.OpenSettings());
        menu.Items.Add("Datenordner öffnen", null, (_, _) =>
        {
            // CreateDirectory does nothing when the folder already exists, so the shell is handed
            // a folder that exists; UseShellExecute is needed because a directory path can't be
            // started as a program.
            Directory.CreateDirectory(dataDirectory);
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(dataDirectory) { UseShellExecute = true });
        });
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Beenden", null, (_, _) => exit());

        // The using declaration disposes the resource stream when the constructor returns, after
        // the Icon has been built from it at the small system icon size.
        using var stream = System.Windows.Application.GetResourceStream(
            new Uri("pack://application:,,,/Assets/app.ico")).Stream;
        _icon = new NotifyIcon
        {
            Icon = new Icon(stream, SystemInformation.SmallIconSize),
            Text = "DesktopLinks",
            ContextMenuStrip = menu,
            Visible = true
        };
        _icon.MouseClick += (_, e) =>
        {
            if (e.Button == MouseButtons.Left)
                manager.OpenSettings();
        };
    }

    public void Dispose()
    {
        // Visible is cleared before Dispose, so the icon is taken out of the notification area
        // explicitly.
        _icon.Visible = false;
        _icon.Dispose();
    }
}
