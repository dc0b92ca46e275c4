using System;

namespace Lornetec.Dms.Quaritra.Rest;

/// <summary>
/// A token provider that always returns no token.
/// </summary>
public sealed class NullQuaritraTokenProvider : IQuaritraTokenProvider
{
    /// <inheritdoc />
    public string GetAccessToken(Uri tenantUrl) => null;
}
