using System.Collections.Generic;

using System.Windows;
using System.Windows.Media;

using DesktopLinks.Core.Layout;
using DesktopLinks.Core.Model;

namespace DesktopLinks.ViewModels;

// Der Badge-Katalog: die sechsundzwanzig festen Abzeichen des Modells.
// Jeder Eintrag ist Schlüssel, Name, Symbol oder Schriftzeichen und Vordergrundfarbe;
// das Modell trägt nur den Schlüssel (Badge), das Aussehen wird hier nachgeschlagen.

/// <summary>Ein Eintrag im Katalog: woran erkannt, wie gezeigt, wie gemeint.</summary>
public sealed record BadgeOption(string? Key, string Name, string Glyph, string Color, bool IsText = false)
{
    /// <summary>
    /// Comma-separated fallback list: WPF uses the first family installed, so the icon code points
    /// still render where only the older icon font exists.
    /// </summary>
    private static readonly FontFamily IconFont = new("Segoe Fluent Icons, Segoe MDL2 Assets");
    private static readonly FontFamily TextFont = new("Segoe UI");

    /// <summary>
    /// Computed once per record from Color; entries without a key (None, "Kein Symbol") or with an
    /// unparsable color get a transparent brush instead of failing.
    /// </summary>
    public Brush Brush { get; } = Key is not null && Argb.TryParse(Color, out var argb)
        ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(argb.R, argb.G, argb.B))
        : Brushes.Transparent;

    /// <summary>
    /// Text badges show a real letter in a normal UI font; the others use code points that only the
    /// icon font draws.
    /// </summary>
    public FontFamily Font => IsText ? TextFont : IconFont;

    public FontWeight Weight => IsText ? FontWeights.Bold : FontWeights.Normal;

    /// <summary>
    /// Letters are set larger and bold so a single character stands out as much as an icon at 13.
    /// </summary>
    public double FontSize => IsText ? 16 : 13;

    /// <summary>
    /// Selection lists show the entry by its Name.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>Der feste Katalog und Nachschlagen je Schlüssel; das Modell kennt nur seine Schlüssel.</summary>
public static class BadgeCatalog
{
    /// <summary>Keine Markierung: nichts wird gezeigt.</summary>
    public static BadgeOption None { get; } = new(null, "Keine Markierung", "", "");

    /// <summary>Die sechsundzwanzig festen Abzeichen, in ihrer festen Reihenfolge.</summary>
    public static IReadOnlyList<BadgeOption> All { get; } =
    [
        new("info", "Information", "i", "#2563EB", true),
        new("wichtig", "Wichtig", "\uE8C9", "#DC2626"),
        new("warnung", "Warnung", "\uE7BA", "#D97706"),
        new("frage", "Offene Frage", "\uE897", "#7C3AED"),
        new("erledigt", "Erledigt", "\uE73E", "#16A34A"),
        new("abgebrochen", "Abgebrochen", "\uE711", "#E11D48"),
        new("arbeit", "In Arbeit", "\uE895", "#0284C7"),
        new("entwurf", "Entwurf", "\uE70F", "#9333EA"),
        new("spaeter", "Später", "\uE823", "#6D28D9"),
        new("test", "Test", "\uF196", "#0D9488"),
        new("bug", "Fehler", "\uEBE8", "#BE123C"),
        new("code", "Code", "\uE943", "#334155"),
        new("werkzeug", "Werkzeug", "\uE90F", "#475569"),
        new("einstellungen", "Einstellungen", "\uE713", "#64748B"),
        new("gesperrt", "Gesperrt", "\uE72E", "#1F2937"),
        new("zugang", "Zugangsdaten", "\uE8D7", "#CA8A04"),
        new("favorit", "Favorit", "\uE735", "#EAB308"),
        new("herz", "Herz", "\uEB52", "#DB2777"),
        new("flagge", "Markiert", "\uE7C1", "#EA580C"),
        new("angeheftet", "Angeheftet", "\uE718", "#0891B2"),
        new("schule", "Schule", "\uE7BE", "#0F766E"),
        new("doku", "Dokumentation", "\uE82D", "#92400E"),
        new("idee", "Idee", "\uE82F", "#F59E0B"),
        new("web", "Web", "\uE774", "#0369A1"),
        new("download", "Download", "\uE896", "#059669"),
        new("start", "Start", "\uE768", "#15803D"),
    ];

    /// <summary>Auswahlliste der Zeichenaktion: zuerst Keine, dann der Katalog in seiner Reihenfolge.</summary>
    public static IReadOnlyList<BadgeOption> Menu { get; } = [None, .. All];

    /// <summary>Auswahlliste der Symbolzeichenaktion: zuerst Kein Symbol, dann der Katalog in seiner Reihenfolge.</summary>
    public static IReadOnlyList<BadgeOption> IconMenu { get; } = [new(null, "Kein Symbol", "", ""), .. All];

    /// <summary>Der Eintrag zum Schlüssel, oder <see langword="null"/> für eine unbekannte Benennung.</summary>
    public static BadgeOption? Find(string? key) =>
        key is null ? null : All.FirstOrDefault(b => b.Key == key);
}
