namespace DesktopLinks.ViewModels;

/// <summary>Etwas, das sich an Ort und Stelle umbenennen lässt: der Titel einer Fläche oder der Name eines Eintrags.</summary>
public interface IRenamable
{
    /// <summary>Der angezeigte Name; die Ansicht schreibt hier den bestätigten Text hinein.</summary>
    string DisplayName { get; set; }

    /// <summary>Solange wahr, zeigt die Ansicht das Eingabefeld.</summary>
    bool Renaming { get; set; }
}
