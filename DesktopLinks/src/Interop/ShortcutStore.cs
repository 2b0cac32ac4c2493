namespace DesktopLinks.Interop;

/// <summary>
/// Bringt die Verknüpfungsdateien in den eigenen Datenordner. Die Benutzeroberfläche
/// löst ihre Symbole erst bei der Anzeige auf – bis dahin liegt die Datei an ihrem
/// Ort. Verschieben oder löschen die Anwenderinnen oder Anwender sie dort, bliebe der
/// Eintrag zwar angezeigt, seine Aktion aber liefe ins Leere. Damit gehört jede
/// Verknüpfung allein der Anwendung.
/// </summary>
internal sealed class ShortcutStore
{
    private readonly string _dataDirectory;

    /// <summary>Richtet den Speicher auf den eigenen Datenordner aus.</summary>
    /// <param name="dataDirectory">Datenordner, in dem die Verknüpfungen liegen.</param>
    public ShortcutStore(string dataDirectory) => _dataDirectory = dataDirectory;

    /// <summary>
    /// Bringt eine Verknüpfung in den eigenen Datenordner, von dem aus sie später aufgelöst wird.
    /// </summary>
    /// <param name="sourceFile">Ursprünglich gewählte Verknüpfungsdatei.</param>
    /// <returns>Relativer Pfad der Kopie im Datenordner.</returns>
    public string Import(string sourceFile)
    {
        var links = Path.Combine(_dataDirectory, "links");
        Directory.CreateDirectory(links);

        // The short random suffix keeps two imports of the same file name apart; for example
        // "Editor.LNK" becomes "Editor-" plus eight hex digits plus ".lnk".
        var name = Path.GetFileNameWithoutExtension(sourceFile) + "-"
                 + Guid.NewGuid().ToString("N")[..8] + Path.GetExtension(sourceFile).ToLowerInvariant();
        // Without an overwrite flag, a name collision throws instead of replacing an existing
        // copy.
        File.Copy(sourceFile, Path.Combine(links, name));
        // Returned relative to the data folder, so stored paths stay valid if that folder moves.
        return Path.Combine("links", name);
    }

    /// <summary>
    /// Löscht die Kopie einer Verknüpfung aus dem eigenen Datenordner. Nicht Vorhandenes
    /// bleibt folgenlos; ein gesperrtes oder geschütztes Verzeichnis wird knapp
    /// protokolliert statt weitergereicht.
    /// </summary>
    /// <param name="relativePath">Relativer Pfad der zu löschenden Kopie.</param>
    public void Delete(string relativePath)
    {
        // File.Delete does not throw for a missing file, so an entry already gone is ignored.
        try { File.Delete(Path.Combine(_dataDirectory, relativePath)); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Write($"Kopie {relativePath} konnte nicht gelöscht werden: {ex.Message}");
        }
    }
}
