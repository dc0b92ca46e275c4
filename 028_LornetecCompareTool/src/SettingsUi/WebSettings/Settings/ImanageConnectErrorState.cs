namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// Holds the most recent iManage connect failure message.
/// </summary>
internal static class ImanageConnectErrorState
{
    /// <summary>
    /// Process-wide and unsynchronised; the next write replaces the message, and empty means no
    /// stored error.
    /// </summary>
    public static string LastError { get; set; } = string.Empty;
}
