using DesktopLinks.Core.Info;

namespace DesktopLinks.ViewModels;

/// <summary>Wetterprognose für einen Tag.</summary>
public sealed record WeatherDayViewModel(string Day, WeatherSymbol Symbol, string Max, string Min, string Label);
