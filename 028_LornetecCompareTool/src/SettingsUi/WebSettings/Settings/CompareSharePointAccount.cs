/*
 * Turns a stored SharePoint account row into the shared ISharePointAccount shape through From.
 * Every field is copied unchanged except the validity status, which is translated between the two
 * enums.
 */
using ElraVan.WebHost;
using Lornetec.Dms.SharePoint.Connections;
using Lornetec.Identity;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// A <see cref="SharePointAccountRow"/> exposed as the shared <see cref="ISharePointAccount"/>.
/// </summary>
internal sealed class CompareSharePointAccount : ISharePointAccount
{
    /// <summary>
    /// The non-nullable strings start empty, so a default-constructed instance carries no nulls in
    /// them.
    /// </summary>
    public string HomeAccountId { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string TenantId { get; set; } = string.Empty;
    public string TenantDisplay { get; set; } = string.Empty;
    public ESharePointAccountValidity Validity { get; set; }
    public string? ValidityReason { get; set; }
    public string? LastCheckedUtc { get; set; }

    /// <summary>
    /// Only Valid and Invalid map across by name. Any other status value becomes Unknown.
    /// </summary>
    public static CompareSharePointAccount From(SharePointAccountRow row) => new()
    {
        HomeAccountId = row.HomeAccountId,
        Username = row.Username,
        TenantId = row.TenantId,
        TenantDisplay = row.TenantDisplay,
        Validity = row.Validity switch
        {
            AccountValidityStatus.Valid => ESharePointAccountValidity.Valid,
            AccountValidityStatus.Invalid => ESharePointAccountValidity.Invalid,
            _ => ESharePointAccountValidity.Unknown
        },
        ValidityReason = row.ValidityReason,
        LastCheckedUtc = row.LastCheckedUtc,
    };
}
