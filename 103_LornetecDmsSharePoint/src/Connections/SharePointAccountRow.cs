using Lornetec.Identity;

namespace Lornetec.Dms.SharePoint.Connections;

/// <summary>
/// One row in the Settings → SharePoint accounts grid. Carries everything the
/// extension needs to render the row AND support Reconnect without
/// an extra MSAL disk read: <see cref="HomeAccountId" /> + <see cref="Username" />
/// feed <c>PowerPointConnect.ReconnectAccountAsync</c> via the snapshot's
/// <c>FindAccount</c>, and <see cref="TenantId" /> is the cross-check that the
/// reconnect actually landed on the same tenant the user picked earlier.
/// </summary>
/// <remarks>
/// Plain immutable row so the extension's VM can be a thin wrapper that maps
/// fields to display strings without re-querying the snapshot. All fields
/// non-null by contract — callers that have nothing to show for a field pass
/// an empty string rather than null.
/// </remarks>
public sealed record SharePointAccountRow(
	string HomeAccountId,
	string Username,
	string TenantId,
	string TenantDisplay,
	AccountValidityStatus Validity,
	string ValidityReason,
	string LastCheckedUtc );
