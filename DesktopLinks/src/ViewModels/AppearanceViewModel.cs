/*
 * Edits a widget's appearance through HSV sliders, an opacity slider, an RGB hex field, colour
 * lists and presets. Every user change ends in Apply, which builds an Appearance from the current
 * values with Current and hands it to the widget. The shared _syncing flag stops the change
 * callbacks from applying while Load or SetColor writes several properties in a row. The
 * constructor loads the widget's stored appearance first, so the controls start from its saved
 * state.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopLinks.Core.Layout;
using DesktopLinks.Core.Model;

namespace DesktopLinks.ViewModels;

public partial class AppearanceViewModel : ObservableObject
{
    private readonly WidgetViewModel _widget;
    private readonly AppServices _services;
    // Unterdrueckt die Rueckkopplung, solange die Reglerwerte aus dem Hex-Feld
    // bzw. dem uebernommenen Darstellungsstil uebernommen werden.
    private bool _syncing;

    /// <summary>
    /// Hue is stored as ColorMath returns it, while Saturation, Brightness and Opacity are kept on
    /// a 0 to 100 scale.
    /// </summary>
    [ObservableProperty] private double _hue;
    [ObservableProperty] private double _saturation;
    [ObservableProperty] private double _brightness;
    [ObservableProperty] private double _opacity;
    [ObservableProperty] private string _textHex = "#FFFFFF";
    [ObservableProperty] private string _titleHex = "#FFFFFF";
    [ObservableProperty] private string _accentHex = "#F0A441";
    [ObservableProperty] private bool _blur;
    [ObservableProperty] private int _iconSize;
    /// <summary>
    /// RGB-only hex of the background; its alpha lives in Opacity.
    /// </summary>
    [ObservableProperty] private string _hex = "";

    public IReadOnlyList<TextColorOption> AccentColors { get; } = new[]
    {
        new TextColorOption("Bernstein", "#F0A441"),
        new TextColorOption("Gelb", "#FACC15"),
        new TextColorOption("Orange", "#FB923C"),
        new TextColorOption("Rot", "#F87171"),
        new TextColorOption("Pink", "#F472B6"),
        new TextColorOption("Violett", "#C084FC"),
        new TextColorOption("Blau", "#60A5FA"),
        new TextColorOption("Türkis", "#22D3EE"),
        new TextColorOption("Grün", "#4ADE80"),
        new TextColorOption("Weiss", "#FFFFFF"),
        new TextColorOption("Hellgrau", "#CBD5E1"),
    };

    /// <summary>
    /// Backgrounds carry alpha as #AARRGGBB, while text colours are plain RGB.
    /// </summary>
    public IReadOnlyList<AppearancePreset> Presets { get; } = new[]
    {
        new AppearancePreset("Nachtblau", "#99203050", "#FFFFFF"),
        new AppearancePreset("Schiefer", "#B31E293B", "#FFFFFF"),
        new AppearancePreset("Graphit", "#CC1F1F1F", "#FFFFFF"),
        new AppearancePreset("Rauchglas", "#80000000", "#FFFFFF"),
        new AppearancePreset("Waldgrün", "#9914532D", "#FFFFFF"),
        new AppearancePreset("Petrol", "#99134E4A", "#FFFFFF"),
        new AppearancePreset("Weinrot", "#997F1D1D", "#FFFFFF"),
        new AppearancePreset("Violett", "#994C1D95", "#FFFFFF"),
        new AppearancePreset("Bernstein", "#9992400E", "#FFFFFF"),
        new AppearancePreset("Vollfarbe Blau", "#FF1D4ED8", "#FFFFFF"),
        new AppearancePreset("Milchglas", "#B3F1F5F9", "#101418"),
        new AppearancePreset("Fast unsichtbar", "#1AFFFFFF", "#FFFFFF"),
    };

    public IReadOnlyList<TextColorOption> TextColors { get; } = new[]
    {
        new TextColorOption("Weiss", "#FFFFFF"),
        new TextColorOption("Hellgrau", "#CBD5E1"),
        new TextColorOption("Dunkel", "#101418"),
        new TextColorOption("Gelb", "#FACC15"),
        new TextColorOption("Orange", "#FB923C"),
        new TextColorOption("Rot", "#F87171"),
        new TextColorOption("Pink", "#F472B6"),
        new TextColorOption("Violett", "#C084FC"),
        new TextColorOption("Blau", "#60A5FA"),
        new TextColorOption("Türkis", "#22D3EE"),
        new TextColorOption("Grün", "#4ADE80"),
    };

    public IReadOnlyList<IconSizeOption> IconSizes { get; } = new[]
    {
        new IconSizeOption(32, "Klein"),
        new IconSizeOption(48, "Mittel"),
        new IconSizeOption(64, "Gross"),
        new IconSizeOption(96, "Sehr gross"),
    };

    internal AppearanceViewModel(WidgetViewModel widget, AppServices services)
    {
        _widget = widget;
        _services = services;
        // Load runs with _syncing set, so building the view model does not push anything back to
        // the widget.
        Load(widget.Model.Appearance);
    }

    public string WindowTitle => "Aussehen – " + _widget.Title;

    public bool ShowAccent => _widget.IsInfo;

    /// Groesse der Symbole ist nur fuer Verknuepfungsleisten sinnvoll.
    public bool ShowIconSize => _widget.IsLinks;

    /// <summary>
    /// Load suppresses Apply, so the explicit Apply afterwards is what reaches the widget. No
    /// TitleForeground is given; if the new Appearance's value does not parse, Load copies the text
    /// colour into the title.
    /// </summary>
    [RelayCommand]
    private void ApplyPreset(AppearancePreset preset)
    {
        // Vorgabe mit der derzeitigen Symbolgroesse und der Akzentfarbe anwenden.
        Load(new Appearance
        {
            Background = preset.Background,
            Foreground = preset.Text,
            IconSize = IconSize,
            Accent = Current().Accent,
            Blur = Blur,
        });
        Apply();
    }

    [RelayCommand]
    private void SetAccentColor(TextColorOption option)
    {
        // The AccentHex change callback parses the value and applies it.
        AccentHex = option.Hex;
    }

    [RelayCommand]
    private void SetTextColor(TextColorOption option)
    {
        TextHex = option.Hex;
    }

    [RelayCommand]
    private void SetTitleColor(TextColorOption option)
    {
        TitleHex = option.Hex;
    }

    [RelayCommand]
    private void ApplyToAll()
    {
        // Every widget gets its own Current() instance built from this editor's values.
        foreach (var widget in _services.Widgets())
        {
            widget.SetAppearance(Current());
        }
    }

    [RelayCommand]
    private void SaveAsDefault()
    {
        // Stores a snapshot of the current values; RequestSave asks the services to persist the
        // settings.
        _services.Config.Settings.DefaultAppearance = Current();
        _services.RequestSave();
    }

    /// Setzt alle Anzeigeelemente aus dem Darstellungsstil.
    private void Load(Appearance appearance)
    {
        // try/finally resets the flag even if a setter throws.
        _syncing = true;
        try
        {
            if (!Argb.TryParse(appearance.Background, out var color))
            {
                // An unparsable stored background falls back to the default Appearance background.
                Argb.TryParse(new Appearance().Background, out color);
            }
            SetColor(color);
            // Alpha becomes a percentage, e.g. 0x99 = 153 gives 153 / 255 * 100 = 60.
            Opacity = color.A / 255.0 * 100;
            Hex = color.ToRgbHex();
            TextHex = Argb.TryParse(appearance.Foreground, out var text)
                ? text.ToRgbHex()
                : "#FFFFFF";
            TitleHex = Argb.TryParse(appearance.TitleForeground, out var title)
                ? title.ToRgbHex()
                : TextHex;
            // A missing accent uses the amber default.
            AccentHex = Argb.TryParse(appearance.Accent ?? "#FFF0A441", out var accent)
                ? accent.ToRgbHex()
                : "#F0A441";
            IconSize = appearance.IconSize;
            Blur = appearance.Blur;
        }
        finally
        {
            _syncing = false;
        }
    }

    private void SetColor(Argb color)
    {
        // Saves and restores the caller's flag. Inside Load it stays set; from OnHexChanged it
        // drops back to false, so the following Apply runs.
        var syncing = _syncing;
        _syncing = true;
        var (hue, saturation, brightness) = ColorMath.ToHsv(color.R, color.G, color.B);
        // For greys the saturation is 0 and the hue carries no information, so the previous hue is
        // kept.
        if (saturation > 0)
        {
            Hue = hue;
        }
        Saturation = saturation * 100;
        Brightness = brightness * 100;
        _syncing = syncing;
    }

    private Appearance Current()
    {
        // Converts the sliders back to 0 to 1 for ColorMath.
        var (r, g, b) = ColorMath.FromHsv(Hue, Saturation / 100, Brightness / 100);
        // Opacity 60 gives 60 / 100 * 255 = 153, rounded to a byte. The clamp keeps values outside
        // 0 to 100 within the byte range.
        var alpha = (byte)double.Round(double.Clamp(Opacity, 0, 100) / 100 * 255);
        // Text, title and accent are always written with full alpha; only the background uses the
        // opacity.
        return new Appearance
        {
            Background = new Argb(alpha, r, g, b).ToHex(),
            Foreground = Argb.TryParse(TextHex, out var foreground)
                ? new Argb(255, foreground.R, foreground.G, foreground.B).ToHex()
                : "#FFFFFFFF",
            TitleForeground = Argb.TryParse(TitleHex, out var title)
                ? new Argb(255, title.R, title.G, title.B).ToHex()
                : "#FFFFFFFF",
            IconSize = IconSize,
            Blur = Blur,
            Accent = Argb.TryParse(AccentHex, out var accent)
                ? new Argb(255, accent.R, accent.G, accent.B).ToHex()
                : "#FFF0A441",
        };
    }

    private void Apply()
    {
        // Skipped while Load or SetColor is filling in values, so a batch of property changes does
        // not trigger one apply per step.
        if (_syncing)
        {
            return;
        }
        var appearance = Current();
        _syncing = true;
        // Drops the two alpha digits after '#', e.g. "#99203050" becomes "#203050". The flag stops
        // OnHexChanged from parsing this back into the sliders.
        Hex = appearance.Background.Remove(1, 2);
        _syncing = false;
        _widget.SetAppearance(appearance);
    }

    partial void OnHueChanged(double value) => Apply();
    partial void OnSaturationChanged(double value) => Apply();
    partial void OnBrightnessChanged(double value) => Apply();
    partial void OnOpacityChanged(double value) => Apply();
    /// <summary>
    /// Only complete, parsable input is applied, so a half-typed hex does not reach the widget.
    /// </summary>
    partial void OnTextHexChanged(string value)
    {
        if (!_syncing && Argb.TryParse(value, out _))
        {
            Apply();
        }
    }
    partial void OnTitleHexChanged(string value)
    {
        if (!_syncing && Argb.TryParse(value, out _))
        {
            Apply();
        }
    }
    partial void OnAccentHexChanged(string value)
    {
        if (!_syncing && Argb.TryParse(value, out _))
        {
            Apply();
        }
    }
    partial void OnBlurChanged(bool value) => Apply();
    partial void OnIconSizeChanged(int value) => Apply();

    partial void OnHexChanged(string value)
    {
        // Invalid or partial input is ignored; the sliders keep their last values.
        if (_syncing || !Argb.TryParse(value, out var color))
        {
            return;
        }
        // SetColor updates the sliders with the flag set, and the single Apply then pushes the
        // result.
        SetColor(color);
        Apply();
    }
}
