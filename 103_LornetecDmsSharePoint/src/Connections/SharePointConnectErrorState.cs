namespace Lornetec.Dms.SharePoint.Connections;

/// <summary>
/// Process-wide holder for the last error message the SharePoint Connect flow
/// surfaced. Replaces the per-host <c>SPPickSiteViewModel.SPSiteStatus</c>
/// binding from the earlier code path: the stateless connect flow has no
/// host-view-model to write into, so errors are surfaced via a single-slot
/// store that the host UI binds to. <c>string.Empty</c> means "no error to
/// show" (matches the <c>Grid.GridError</c> attached-property convention).
/// </summary>
/// <remarks>
/// This is single-slot — at any point only the most recent error is visible.
/// The Connect button is in flight at most once at a time, so back-to-back
/// errors writing over each other is not a concern; the next Connect attempt
/// resets the slot to empty before launching the flow.
/// </remarks>
public static class SharePointConnectErrorState
{
	/// <summary>
	/// Backing field for the message string.
	/// Initialised to <c>string.Empty</c> (matches the AttachedProperty
	/// default in <c>Grid.GridError</c>).
	/// </summary>
	private static string s_lastError = string.Empty;

	/// <summary>
	/// Gets or sets the error message string surfaced to the host. Setting
	/// it to <c>string.Empty</c> clears the surface.
	/// </summary>
	public static string LastError
	{
		// Reads return whatever was last assigned, with no change or default applied; an empty
		// string is what the host takes to mean there is no error to show.
		get => s_lastError;
		// The value is stored exactly as given, with no validation. Each assignment replaces the
		// previous message, so only the latest one is kept.
		set => s_lastError = value;
	}
}
