using System;

namespace Lornetec.Dms.Quaritra;

/// <summary>
/// A Renvobex 365 access token for one tenant, with the moment it stops being valid.
/// </summary>
public sealed class QuaritraAccessToken
{
    public QuaritraAccessToken(Uri tenant, string token, DateTimeOffset expiresAt)
    {
        Tenant = tenant;
        Token = token;
        ExpiresAt = expiresAt;
    }

    /// <summary>
    /// The tenant the token was issued for.
    /// </summary>
    public Uri Tenant { get; }

    /// <summary>
    /// The bearer token (JWT) itself.
    /// </summary>
    public string Token { get; }

    public DateTimeOffset ExpiresAt { get; }
}
