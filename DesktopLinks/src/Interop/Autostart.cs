using System.IO;
using Microsoft.Win32;

namespace DesktopLinks.Interop;

/// <summary>
/// "Start with Windows" via the per-user HKCU Run key — no admin rights, no
/// installer. The command pins the current ProcessPath and, if given, the data
/// directory.
/// </summary>
internal static class Autostart
{
    private const string KeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "DesktopLinks";

    public static string CommandFor(string[] args)
    {
        var cmd = $"\"{Environment.ProcessPath}\"";
        var i = Array.IndexOf(args, "--data");
        // A trailing "--data" with no value is ignored, and only its first occurrence counts.
        if (i >= 0 && i + 1 < args.Length)
        {
            // Backslashes before the closing quote are doubled, so a folder such as "C:\" is read
            // back as C:\ and does not escape the quote.
            var dir = Path.GetFullPath(args[i + 1]);
            cmd += $" --data \"{dir}{new string('\\', dir.Length - dir.TrimEnd('\\').Length)}\"";
        }
        return cmd;
    }

    public static bool IsEnabled(string command)
    {
        using var key = Registry.CurrentUser.OpenSubKey(KeyPath);
        // A missing key or value compares as null, so it reads as disabled.
        return string.Equals(key?.GetValue(ValueName) as string,
            command, StringComparison.OrdinalIgnoreCase);
    }

    public static void Set(bool enabled, string command)
    {
        using var key = Registry.CurrentUser.CreateSubKey(KeyPath);
        if (enabled) key.SetValue(ValueName, command);
        else key.DeleteValue(ValueName, throwOnMissingValue: false);
    }
}
