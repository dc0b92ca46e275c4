#nullable enable

using System;

namespace Lornetec.Dms.SharePoint.Auth
{
    /// <summary>
    /// Result of a successful authentication.
    /// </summary>
    public sealed record AuthResult(string AccessToken, string TenantId, string Username, string HomeAccountId,
        DateTimeOffset ExpiresOn);
}
