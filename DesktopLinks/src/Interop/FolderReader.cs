/*
 * Lists the visible immediate entries of a folder, with directories first and names in logical
 * order, capped at MaxEntries. A missing folder, or an IO, access or security error, gives an
 * unreachable result with an empty list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace DesktopLinks.Interop;

internal sealed record FolderEntry(string Path, bool IsDirectory);

internal sealed record FolderContent(
    bool Reachable,
    IReadOnlyList<FolderEntry> Entries,
    bool Truncated);

/// <summary>
/// Learns what is inside a folder.
/// </summary>
internal static class FolderReader
{
    /// <summary>The most entries a list holds; the rest is cut off.</summary>
    public const int MaxEntries = 500;

    /// <summary>
    /// Compares runs of digits by numeric value, so "file2" sorts before "file10".
    /// </summary>
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int StrCmpLogicalW(string a, string b);

    public static FolderContent Read(string folder)
    {
        try
        {
            var directory = new DirectoryInfo(folder);
            if (!directory.Exists)
                return new FolderContent(false, Array.Empty<FolderEntry>(), false);

            var entries = new List<FolderEntry>();
            foreach (var info in directory.EnumerateFileSystemInfos())
            {
                // An entry with either attribute set is dropped before the cap, so it never uses
                // up one of the MaxEntries slots.
                if ((info.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0)
                    continue;
                entries.Add(new FolderEntry(info.FullName,
                    (info.Attributes & FileAttributes.Directory) != 0));
            }
            // Folders before files, names with digits in their sequence.
            entries.Sort((a, b) => a.IsDirectory != b.IsDirectory
                ? (a.IsDirectory ? -1 : 1)
                : StrCmpLogicalW(Path.GetFileName(a.Path), Path.GetFileName(b.Path)));

            // The cap applies after sorting: 503 visible entries keep the first 500 in sorted
            // order with Truncated true, while exactly 500 leaves Truncated false.
            var truncated = entries.Count > MaxEntries;
            return new FolderContent(true,
                truncated ? entries.GetRange(0, MaxEntries) : entries, truncated);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SecurityException)
        {
            return new FolderContent(false, Array.Empty<FolderEntry>(), false);
        }
    }
}
