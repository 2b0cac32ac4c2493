using DesktopLinks.Core.Model;

namespace DesktopLinks.Core.Links;

/// <summary>Turns what is dropped on a widget into link items.</summary>
public static class LinkFactory
{
    /// <summary>
    /// A file or folder as an item. A shortcut file (.lnk, .url) is copied into the data folder
    /// through <paramref name="import"/>, which returns the copy's relative path.
    /// </summary>
    public static LinkItem FromPath(string path, bool isDirectory, Func<string, string> import)
    {
        var fullPath = Path.GetFullPath(path);
        return IsShortcut(fullPath, isDirectory)
            ? new LinkItem { Kind = LinkKind.ShortcutFile, Name = DisplayName(fullPath, isDirectory), Target = import(fullPath) }
            : new LinkItem { Kind = LinkKind.Path, Name = DisplayName(fullPath, isDirectory), Target = fullPath };
    }

    /// <summary>An http or https address as an item named after its host; null for anything else.</summary>
    public static LinkItem? FromUrl(string? url)
    {
        if (!Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            return null;
        return new LinkItem { Kind = LinkKind.Url, Name = uri.Host, Target = uri.AbsoluteUri };
    }

    /// <summary>A folder's name (a drive root keeps its path), a shortcut's name without extension, else the file name.</summary>
    public static string DisplayName(string path, bool isDirectory)
    {
        if (isDirectory)
        {
            var name = Path.GetFileName(Path.TrimEndingDirectorySeparator(path));
            return name.Length > 0 ? name : path;
        }
        return IsShortcut(path, false) ? Path.GetFileNameWithoutExtension(path) : Path.GetFileName(path);
    }

    /// <summary>Where the item leads: a shortcut's copy in the data folder, else its Target.</summary>
    public static string ResolveTarget(LinkItem item, string dataDirectory) =>
        item.Kind == LinkKind.ShortcutFile ? Path.GetFullPath(Path.Combine(dataDirectory, item.Target)) : item.Target;

    private static bool IsShortcut(string path, bool isDirectory) =>
        !isDirectory && Path.GetExtension(path).ToLowerInvariant() is ".lnk" or ".url";
}
