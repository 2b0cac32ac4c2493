namespace DesktopLinks.ViewModels;

/// <summary>
/// Entry of the time zone list: a null id stands for the local time.
/// </summary>
public sealed record TimeZoneOption(string? Id, string Text)
{
    /// <summary>
    /// Returning Text lets lists show the entry without a template.
    /// </summary>
    public override string ToString() => Text;
}
