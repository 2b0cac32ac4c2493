using System.Windows.Media;
using DesktopLinks.Core.Layout;

namespace DesktopLinks.ViewModels;

/// <summary>One entry in the background colour palette: a named ARGB value with its text
/// colour. The swatch brush is built once so the template never converts colours.</summary>
public sealed record AppearancePreset(string Name, string Background, string Text = "#FFFFFF")
{
    /// <summary>
    /// A background that does not parse shows a gray swatch instead of throwing, so one bad palette
    /// entry cannot break the menu.
    /// </summary>
    public Brush Swatch { get; } = Argb.TryParse(Background, out Argb c)
        ? new SolidColorBrush(Color.FromRgb(c.R, c.G, c.B))
        : Brushes.Gray;
}

/// <summary>One entry in the text colour palette: a named hex value, no alpha shown.</summary>
public sealed record TextColorOption(string Name, string Hex)
{
    public Brush Swatch { get; } = Argb.TryParse(Hex, out Argb c)
        ? new SolidColorBrush(Color.FromRgb(c.R, c.G, c.B))
        : Brushes.White;
}

/// <summary>Icon size choice: the value is the logical-pixel edge, <see cref="Text"/> what the
/// menu shows.</summary>
public sealed record IconSizeOption(int Value, string Text)
{
    /// <summary>
    /// Combo boxes and menus without a template show ToString, so this returns the label instead of
    /// the record dump.
    /// </summary>
    public override string ToString() => Text;
}
