namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// How the comparison window should behave with respect to the settings page.
/// Admin / machine settings are <see cref="ShowExpanded"/> and <see cref="ShowCollapsed"/> (read-only).
/// <see cref="RememberBetweenSessions"/> is a user preference persisted in user settings.
/// </summary>
public enum CompareWindowSummaryPolicy
{
    /// <summary>Admin-enforced: settings page visible expanded (read-only).</summary>
    ShowExpanded = 0,

    /// <summary>Admin-enforced: settings page visible collapsed (read-only).</summary>
    ShowCollapsed = 1,

    /// <summary>Settings page hidden. User preference (persisted in user settings).</summary>
    Hidden = 2,

    /// <summary>
    /// Remember last expanded/collapsed state, restored at the next comparison window.
    /// User preference (persisted in user settings).
    /// </summary>
    RememberBetweenSessions = 3
}
