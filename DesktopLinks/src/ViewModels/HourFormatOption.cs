namespace DesktopLinks.ViewModels;

/// <summary>
/// Entry of the hour format list: null follows the Windows setting.
/// </summary>
public sealed record HourFormatOption(bool? Hour12, string Text)
{
    /// <summary>
    /// Returning Text lets lists show the entry without a template.
    /// </summary>
    public override string ToString() => Text;
}
