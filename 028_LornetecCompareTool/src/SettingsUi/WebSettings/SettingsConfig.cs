namespace Lornetec.CompareTool.SettingsUi.WebSettings;

/// <summary>
/// Configuration data for web settings mode.
/// </summary>
public class SettingsConfig
{
    /// <summary>
    /// The header is shown unless turned off; the string members stay null when unset.
    /// </summary>
    public bool ShowHeader { get; set; } = true;
    public string? Title { get; set; }
    public string? Subtitle { get; set; }
    public string? InitialTab { get; set; }
    public string? Locale { get; set; }
}
