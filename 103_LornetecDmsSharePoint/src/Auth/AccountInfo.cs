namespace Lornetec.Dms.SharePoint.Auth
{
    /// <summary>
    /// Information about a cached account.
    /// </summary>
    public sealed record AccountInfo(string Username, string TenantId, string HomeAccountId);
}
