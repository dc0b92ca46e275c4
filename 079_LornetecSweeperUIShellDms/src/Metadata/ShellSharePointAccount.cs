/*
 * Converts a SharePointAccountRow into the account object published in the settings account list.
 * Identity strings, tenant strings, reason and timestamp are copied one to one, and the row's
 * validity status is mapped onto ESharePointAccountValidity.
 */
using Lornetec.Dms.SharePoint.Connections;
using Lornetec.Identity;
using Lornetec.Metadata.WebHost;

namespace Lornetec.Sweeper.UI.Shell.Dms.Metadata;

/// <summary>
/// Mutable data carrier for the
/// <c>dms.sharepoint.accounts</c> settings element array. Implements
/// <see cref="ISharePointAccount"/> and carries its own
/// <see cref="From"/> factory.
/// </summary>
internal sealed class ShellSharePointAccount : ISharePointAccount
{
    public string HomeAccountId { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string TenantId { get; set; } = string.Empty;
    public string TenantDisplay { get; set; } = string.Empty;
    public ESharePointAccountValidity Validity { get; set; }
    public string? ValidityReason { get; set; }
    public string? LastCheckedUtc { get; set; }

    /// <summary>
    /// Valid and Invalid map to their namesakes, and every other AccountValidityStatus becomes
    /// Unknown. So a row whose status has no match still produces an account entry instead of
    /// failing the list.
    /// </summary>
    public static ShellSharePointAccount From(SharePointAccountRow row) => new()
    {
        HomeAccountId = row.HomeAccountId,
        Username = row.Username,
        TenantId = row.TenantId,
        TenantDisplay = row.TenantDisplay,
        Validity = row.Validity switch
        {
            AccountValidityStatus.Valid => ESharePointAccountValidity.Valid,
            AccountValidityStatus.Invalid => ESharePointAccountValidity.Invalid,
            _ => ESharePointAccountValidity.Unknown,
        },
        ValidityReason = row.ValidityReason,
        LastCheckedUtc = row.LastCheckedUtc,
    };
}
