/*
 * Backs the settings window of a clock, calendar or weather widget by reading and writing the
 * widget model's settings objects directly. Most setters write the model and then call Changed,
 * which raises the property change and tells the widget through InfoSettingsChanged. Paired
 * booleans such as Analog/Digital and Celsius/Fahrenheit store one value and raise the partner's
 * change. A city search queries the weather service into Results, and SelectPlace copies the
 * chosen place into the weather settings.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DesktopLinks.Core.Info;
using DesktopLinks.Core.Model;

namespace DesktopLinks.ViewModels;

/// <summary>
/// "Einstellungen" window of a clock, calendar or weather link.
/// </summary>
public partial class InfoSettingsViewModel : ObservableObject
{
    readonly WidgetViewModel _widget;
    readonly AppServices _services;

    /// <summary>
    /// Toggling this re-evaluates CanSearch, so the search command stays disabled while a search is
    /// running.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SearchCommand))]
    private bool _searching;

    internal InfoSettingsViewModel(WidgetViewModel widget, AppServices services)
    {
        _widget = widget;
        _services = services;

        HourFormats =
        [
            new HourFormatOption(null, "Wie in Windows eingestellt"),
            new HourFormatOption(false, "24 Stunden"),
            new HourFormatOption(true, "12 Stunden"),
        ];

        // Only clock widgets get entries, led by a null id for local time. Other kinds get an
        // empty list.
        TimeZones = IsClock
            ? ([new TimeZoneOption(null, "Ortszeit dieses Rechners"), ..TimeZoneInfo.GetSystemTimeZones().Select(zone => new TimeZoneOption(zone.Id, zone.DisplayName))])
            : ([]);

        // Prefills the search box with the stored place name.
        if (IsWeather)
        {
            Query = Weather.Place;
        }
    }

    ClockSettings Clock => _widget.Model.Clock;
    CalendarSettings Calendar => _widget.Model.Calendar;
    WeatherSettings Weather => _widget.Model.Weather;

    public bool IsClock => _widget.Kind == WidgetKind.Clock;
    public bool IsCalendar => _widget.Kind == WidgetKind.Calendar;
    public bool IsWeather => _widget.Kind == WidgetKind.Weather;

    public string WindowTitle => _widget.Kind switch
    {
        WidgetKind.Clock => "Uhr einstellen",
        WidgetKind.Calendar => "Kalender einstellen",
        _ => "Wetter einstellen",
    };

    public bool ShowHeader
    {
        get => _widget.ShowHeader;
        set
        {
            // Writes the inverse MinimalHeader flag. It does not call InfoSettingsChanged.
            _widget.MinimalHeader = !value;
            OnPropertyChanged();
        }
    }

    public string Title
    {
        get => _widget.Title;
        set
        {
            // Blank or whitespace input is ignored and the old title is kept. The change is still
            // raised so bindings can read back the stored title.
            if (value.Trim().Length > 0)
            {
                _widget.Title = value.Trim();
            }

            OnPropertyChanged();
        }
    }

    // ----- Clock -----------------------------------------------------------

    public bool Analog
    {
        get => Clock.Face == ClockFace.Analog;
        set
        {
            // Changed raises "Analog", and Digital is raised separately because it is derived.
            Clock.Face = value ? ClockFace.Analog : ClockFace.Digital;
            Changed();
            OnPropertyChanged(nameof(Digital));
        }
    }

    public bool Digital
    {
        get => !Analog;
        set => Analog = !value;
    }

    public bool Seconds
    {
        get => Clock.Seconds;
        set
        {
            Clock.Seconds = value;
            Changed();
        }
    }

    public bool Date
    {
        get => Clock.Date;
        set
        {
            Clock.Date = value;
            Changed();
        }
    }

    public IReadOnlyList<HourFormatOption> HourFormats { get; }

    public HourFormatOption HourFormat
    {
        // The three options cover null, false and true, so First always finds a match.
        get => HourFormats.First(option => option.Hour12 == Clock.Hour12);
        set
        {
            // A null selection stores null, which follows the Windows setting.
            Clock.Hour12 = value?.Hour12;
            Changed();
        }
    }

    public IReadOnlyList<TimeZoneOption> TimeZones { get; }

    public TimeZoneOption TimeZone
    {
        // An id with no matching entry shows as index 0, the local-time entry.
        get => TimeZones.FirstOrDefault(option => option.Id == Clock.TimeZone) ?? TimeZones[0];
        set
        {
            // The local-time entry has a null id, so selecting it clears the stored zone.
            Clock.TimeZone = value?.Id;
            Changed();
        }
    }

    // ----- Calendar ----------------------------------------------------------

    public bool WeekNumbers
    {
        get => Calendar.WeekNumbers;
        set
        {
            Calendar.WeekNumbers = value;
            Changed();
        }
    }

    // ----- Weather -----------------------------------------------------------

    public string CurrentPlace => Weather.HasPlace
        ? string.IsNullOrEmpty(Weather.Region) ? Weather.Place : $"{Weather.Place}, {Weather.Region}"
        : "Noch kein Ort gewählt";

    public bool Celsius
    {
        get => Weather.Unit == TemperatureUnit.Celsius;
        set
        {
            Weather.Unit = value ? TemperatureUnit.Celsius : TemperatureUnit.Fahrenheit;
            Changed();
            // Fahrenheit is derived from the same Unit value, so its change is raised here.
            OnPropertyChanged(nameof(Fahrenheit));
        }
    }

    public bool Fahrenheit
    {
        get => !Celsius;
        set => Celsius = !value;
    }

    public string ProviderName => OpenMeteo.Name;

    // ----- City search ---------------------------------------------------------------

    [ObservableProperty]
    private string _query = "";

    [ObservableProperty]
    private string _searchStatus = "";

    public ObservableCollection<WeatherPlace> Results { get; } = [];

    bool CanSearch() => !Searching;

    [RelayCommand(CanExecute = nameof(CanSearch))]
    async Task Search()
    {
        var name = Query.Trim();
        // Input shorter than two characters after trimming returns before Searching is set, so
        // nothing is cleared.
        if (name.Length < 2)
        {
            SearchStatus = "Bitte mindestens zwei Buchstaben eingeben.";
            return;
        }

        Searching = true;
        SearchStatus = "Suche …";
        // Old results are cleared before the await, so a stale list never shows during the search.
        Results.Clear();

        try
        {
            var places = await _services.Weather.SearchAsync(name);
            // A null result means the service could not be reached. An empty list means no match.
            if (places is null)
            {
                SearchStatus = "Die Ortssuche ist nicht erreichbar. Besteht eine Verbindung ins Internet?";
                return;
            }

            foreach (var place in places)
            {
                Results.Add(place);
            }

            SearchStatus = places.Count == 0 ? $"Kein Ort gefunden für «{name}»." : "Ort in der Liste anklicken:";
        }
        finally
        {
            // Runs on the early return and on exceptions too, so the command is re-enabled in
            // every case.
            Searching = false;
        }
    }

    public void SelectPlace(WeatherPlace place)
    {
        Weather.Place = place.Name;
        Weather.Region = place.Region;
        Weather.Latitude = place.Latitude;
        Weather.Longitude = place.Longitude;
        // CurrentPlace is computed from the weather settings, so its change must be raised here.
        OnPropertyChanged(nameof(CurrentPlace));
        SearchStatus = "";
        Results.Clear();
        // The widget is notified once, after all four fields are set.
        _widget.InfoSettingsChanged();
    }

    /// <summary>
    /// Öffnet die Web-Seite des Wetteranbieters.
    /// </summary>
    [RelayCommand]
    void OpenProvider()
    {
        try
        {
            // UseShellExecute hands the address to the shell so the default browser opens it.
            // Without it, Process.Start would try to run the address as a program.
            Process.Start(new ProcessStartInfo(OpenMeteo.Website) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the window stays open.
            Log.Write("Öffnen von " + OpenMeteo.Website + " fehlgeschlagen: " + ex.Message);
        }
    }

    // ----- shared -------------------------------------------------------------------

    void Changed([CallerMemberName] string? property = null)
    {
        // CallerMemberName supplies the calling setter's name. For example, the Seconds setter
        // raises "Seconds".
        OnPropertyChanged(property);
        _widget.InfoSettingsChanged();
    }
}
