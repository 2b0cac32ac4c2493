namespace DesktopLinks.Core.Model;

/// <summary>What kind of target a link points to.</summary>
public enum LinkKind
{
    /// <summary>A local folder or file.</summary>
    Path,

    /// <summary>A .lnk shortcut file.</summary>
    ShortcutFile,

    /// <summary>A website address.</summary>
    Url
}
