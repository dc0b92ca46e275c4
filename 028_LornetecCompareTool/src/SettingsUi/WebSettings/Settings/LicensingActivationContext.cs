namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// Transient UI state backing the License tab's product key
/// activation flow.
/// </summary>
public class LicensingActivationContext
{
    /// <summary>
    /// Starts at "enter". The tab shows whatever string is held here, so values must match the step
    /// names the form knows.
    /// </summary>
    public string Step { get; set; } = "enter";
    /// <summary>
    /// Empty string means no error to show.
    /// </summary>
    public string Error { get; set; } = "";
}
