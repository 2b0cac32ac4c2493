/*
 * Checks how dropped paths and pasted text become link items and how items are reordered.
 * LinkFactory chooses the item kind and display name from a path, and it hands shortcut files to
 * an import function supplied by the caller, storing the relative path that function returns.
 * ResolveTarget later joins such a path to a base folder, and ListOrder.Move moves one list entry
 * to a gap.
 */
using DesktopLinks.Core.Links;
using DesktopLinks.Core.Model;

namespace DesktopLinks.Core.Tests;

public sealed class LinkTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("desktoplinks-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void DroppedPathsBecomeItems()
    {
        var imported = new List<string>();
        // Records each file passed for import and returns a fixed relative path, which the
        // shortcut item has to store as its target.
        string Import(string file)
        {
            imported.Add(file);
            return Path.Combine("links", "Editor-1234abcd.lnk");
        }

        // A trailing separator is ignored when naming the folder.
        var folder = LinkFactory.FromPath(Path.Combine(_folder, "Projekte") + Path.DirectorySeparatorChar, true, Import);
        // A plain file keeps its full name, all dots included, and its absolute path as target.
        var file = LinkFactory.FromPath(Path.Combine(_folder, "Bericht.final.pdf"), false, Import);
        var shortcut = LinkFactory.FromPath(Path.Combine(_folder, "Editor.LNK"), false, Import);

        Assert.Equal((LinkKind.Path, "Projekte"), (folder.Kind, folder.Name));
        Assert.Equal((LinkKind.Path, "Bericht.final.pdf", Path.Combine(_folder, "Bericht.final.pdf")), (file.Kind, file.Name, file.Target));
        Assert.Equal((LinkKind.ShortcutFile, "Editor", Path.Combine("links", "Editor-1234abcd.lnk")), (shortcut.Kind, shortcut.Name, shortcut.Target));
        // The shortcut extension is matched regardless of case, and only the shortcut is passed to
        // Import.
        Assert.Equal(new[] { Path.Combine(_folder, "Editor.LNK") }, imported);
        // A relative shortcut target is joined to the base folder, while an absolute path comes
        // back unchanged.
        Assert.Equal(Path.Combine(_folder, "links", "Editor-1234abcd.lnk"), LinkFactory.ResolveTarget(shortcut, _folder));
        Assert.Equal(file.Target, LinkFactory.ResolveTarget(file, _folder));
    }

    [Fact]
    public void DriveRootKeepsItsPath()
    {
        var root = Path.GetPathRoot(_folder)!;
        // DisplayName returns a drive root unchanged.
        Assert.Equal(root, LinkFactory.DisplayName(root, true));
    }

    [Fact]
    public void WebAddressBecomesAnItemNamedAfterItsHost()
    {
        // Surrounding spaces are trimmed, and the host, www included, becomes the name.
        var item = LinkFactory.FromUrl("  https://www.example.org/seite?x=1  ");

        Assert.NotNull(item);
        Assert.Equal((LinkKind.Url, "www.example.org", "https://www.example.org/seite?x=1"), (item.Kind, item.Name, item.Target));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("einfach nur Text")]
    [InlineData("ftp://example.org/datei")]
    public void AnythingButAWebAddressGivesNoItem(string? text) => Assert.Null(LinkFactory.FromUrl(text));

    [Theory]
    // Gaps name the list as it was: gap 3 lies between c and d.
    [InlineData(0, 3, 2, "bcad")]
    [InlineData(3, 0, 0, "dabc")]
    // The gap just behind the item itself leaves it in place.
    [InlineData(1, 2, 1, "abcd")]
    // Out of range is clamped to the ends.
    [InlineData(0, 99, 3, "bcda")]
    public void MoveTakesTheItemToTheGap(int from, int gap, int expected, string order)
    {
        var list = "abcd".ToList();

        // Move returns the item's new index; an item moved forward lands at gap − 1 because its
        // own slot closes, so moving from 0 to gap 3 gives index 2, and the clamped gap 4 gives 3.
        Assert.Equal(expected, ListOrder.Move(list, from, gap));
        Assert.Equal(order, new string(list.ToArray()));
    }
}
