/*
 * Runs queued icon jobs one at a time on a single background STA thread. Each job can check that
 * its target exists, loads a 128-pixel shell icon only if it does, and passes the icon and the
 * existence flag back through the application dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace DesktopLinks.Interop;

/// <summary>
/// Loads icons in the background one at a time, so opening a folder doesn't
/// feel stuck waiting for the decoding.
/// </summary>
internal sealed class IconLoader
{
    private const int IconPixels = 128;

    private readonly BlockingCollection<Action> _queue = new();

    public IconLoader()
    {
        var thread = new Thread(Run) { IsBackground = true, Name = "DesktopLinks.IconLoader" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public void Load(string target, bool checkExists, Action<ImageSource?, bool> done)
    {
        _queue.Add(() =>
        {
            // When checkExists is false, the target counts as existing and the file system is not
            // checked.
            var exists = !checkExists || File.Exists(target) || Directory.Exists(target);
            var icon = exists ? ShellIcons.Load(target, IconPixels) : null;
            // If there is no current Application, done is never called.
            Application.Current?.Dispatcher.BeginInvoke(() => done(icon, exists));
        });
    }

    private void Run()
    {
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            // A failing job is logged, and the loop moves on to the next one.
            try { work(); }
            catch (Exception ex) { Log.Write("Symbol laden: " + ex.Message); }
        }
    }
}
