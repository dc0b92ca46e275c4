namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Thrown when cached accounts for a tenant prefix are ambiguous (multiple
/// accounts, no single winning home-account id).
/// </summary>
public sealed class TenantRoutingAmbiguousException : Exception
{
    public string TenantPrefix { get; }
    public int CachedAccountCount { get; }

    /// <summary>
    /// The count is the number of cached accounts seen for the prefix, so zero and one are possible
    /// values when no single home-account id won.
    /// </summary>
    public TenantRoutingAmbiguousException(string tenantPrefix, int cachedAccountCount, string message)
        : base(message)
    {
        TenantPrefix = tenantPrefix;
        CachedAccountCount = cachedAccountCount;
    }
}
