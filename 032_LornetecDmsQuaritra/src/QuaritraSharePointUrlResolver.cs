using System.Collections.Concurrent;
using System.Net;
using Lornetec.Culture;
using Lornetec.Dms.Quaritra.Rest;
using Lornetec.Dms.InputFile;
using log4net;

namespace Lornetec.Dms.Quaritra;

/// <summary>
/// Resolves SharePoint document URLs through Renvobex 365 for the configured default tenant.
/// </summary>
public sealed partial class QuaritraSharePointUrlResolver : IInputResourceIdentifierResolver
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(QuaritraSharePointUrlResolver));

    /// <summary>
    /// How long to wait for Renvobex 365 to list a document before concluding that it does not.
    /// </summary>
    private static readonly TimeSpan LookupTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Documents Renvobex 365 was found not to list, keyed by the document URL.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _queriedThisSession = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Latest versions looked up ahead of <see cref="Resolve"/>, keyed by the document URL and removed when used.
    /// </summary>
    private readonly ConcurrentDictionary<string, QuaritraLatestVersion> _prepared =
        new(StringComparer.OrdinalIgnoreCase);

    private readonly Func<string> _tenantsJson;

    private readonly IQuaritraTokenCache _tokens;

    private readonly IQuaritraRestClient _rest;

    private readonly Func<bool> _sharePointEnabled;

    /// <summary>
    /// Builds the descriptors for resolved documents.
    /// </summary>
    private readonly QuaritraInputResourceIdentifierResolver _inner;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public QuaritraSharePointUrlResolver(
        Func<string> tenantsJson,
        IQuaritraTokenCache tokens,
        IQuaritraRestClient restClient,
        Func<bool> sharePointEnabled)
    {
        _tenantsJson = tenantsJson;
        _tokens = tokens;
        _rest = restClient;
        _sharePointEnabled = sharePointEnabled;
        // The inner resolver reads the same tenant list, so both agree on which tenant is the
        // default.
        _inner = new QuaritraInputResourceIdentifierResolver(tenantsJson, true);
    }

    /// <inheritdoc />
    public FileSource Source => FileSource.SharePoint;

    /// <inheritdoc />
    public bool CanHandle(string resourceIdentifier)
    {
        if (SharePointDocument.TryParse(resourceIdentifier) is not { } document)
        {
            return false;
        }

        // No tenant can be asked when none is configured.
        if (ResolveTenant() is not { } tenant)
        {
            return false;
        }

        // With the SharePoint setting off every recognised document is taken; otherwise only those Renvobex 365 lists
        // for a tenant with a cached token.
        return !_sharePointEnabled() || (_tokens.HasToken(tenant) && OwnsDocument(tenant, document));
    }

    /// <inheritdoc />
    public IInputFile Resolve(string resourceIdentifier)
    {
        SharePointDocument document = SharePointDocument.TryParse(resourceIdentifier)
            ?? throw new InputFileException(Messages.Quaritra_InvalidLink);

        Uri tenant = ResolveTenant()
            ?? throw new InputFileException(Messages.Quaritra_InvalidLink);

        QuaritraFileDescriptor descriptor = _inner.ResolveDescriptor(QuaritraIdentifier.Link(
            document.FileName,
            document.Url,
            document.SiteUrl,
            version: null,
            tenant: tenant.AbsoluteUri.TrimEnd('/'),
            downloadUrl: null));

        // A version looked up earlier for the same document is stamped on the descriptor.
        return _prepared.TryRemove(
            document.Url,
            out QuaritraLatestVersion? version) ? descriptor.WithVersion(version) : descriptor;
    }

    /// <summary>
    /// Re-reads the settings on every call, so a changed tenant list takes effect without
    /// rebuilding the resolver; null when no entry validates.
    /// </summary>
    private Uri? ResolveTenant() => QuaritraTenantUrl.TryNormalize(QuaritraTenants.ResolveDefaultUrl(_tenantsJson()));

    private bool RecordMiss(SharePointDocument document, string reason)
    {
        // The host is logged rather than the full URL, so document paths stay out of the log.
        Log.Info($"Renvobex 365 does not list a document on {new Uri(document.Url).Host} ({reason}); leaving it to SharePoint.");
        // Remembers the miss under the document URL, compared case-insensitively, so later lookups
        // for the same document can skip Renvobex 365.
        _queriedThisSession[document.Url] = true;
        return false;
    }

    /// <summary>
    /// Whether an Renvobex 365 answer is final enough to ignore this document.
    /// </summary>
    /// <remarks>
    /// Only client errors count, and not those that mean Renvobex 365 did not answer (auth rejected, timeout,
    /// rate limit).
    /// </remarks>
    private static bool IsDefinitiveMiss(HttpStatusCode status)
    {
        // Only 4xx codes can count; 2xx, 3xx and 5xx never mark a document as missing.
        int code = (int)status;
        if (code is < 400 or >= 500)
        {
            return false;
        }

        // These four mean the request was refused or unanswered, so the document may still be
        // listed and is not recorded as a miss.
        return status is not (HttpStatusCode.Unauthorized
            or HttpStatusCode.Forbidden
            or HttpStatusCode.RequestTimeout
            or HttpStatusCode.TooManyRequests);
    }

    /// <summary>
    /// A document hosted on SharePoint, recovered from its browser URL.
    /// </summary>
    /// <remarks>
    /// SharePoint hosts several URL paths that are not documents: API endpoints, the SharePoint app, sharing links and
    /// the OneDrive personal host. Those are rejected outright.
    /// </remarks>
    private sealed record SharePointDocument(string Url, string SiteUrl, string FileName)
    {
        /// <summary>
        /// Path segments that are never part of a document URL.
        /// </summary>
        private static readonly string[] ReservedPathSegments = { "_layouts", "_api", "_vti_bin", "_vti_history" };

        /// <summary>
        /// Recognises a SharePoint document URL.
        /// </summary>
        public static SharePointDocument? TryParse(string? resourceIdentifier)
        {
            // Rejects non-HTTPS links, links carrying credentials, non-SharePoint hosts, OneDrive
            // personal hosts and sharing links before any path work.
            if (!Uri.TryCreate(resourceIdentifier, UriKind.Absolute, out Uri? uri)
                || uri.Scheme != Uri.UriSchemeHttps
                || uri.UserInfo.Length > 0
                || !SharePointUrls.IsSharePointHost(uri.Host)
                || SharePointUrls.IsPersonalHost(uri.Host)
                || SharePointUrls.IsSharingLink(uri.AbsolutePath))
            {
                return null;
            }

            // Segments are unescaped before the reserved-segment check, so an encoded "_api" is
            // still caught; empty segments from doubled slashes are dropped.
            string[] segments = Uri.UnescapeDataString(uri.AbsolutePath)
                .Split('/', StringSplitOptions.RemoveEmptyEntries);

            // A document sits at least three path segments deep; anything shallower is a landing page, not a document.
            if (segments.Length < 3 || segments.Any(segment => ReservedPathSegments.Contains(segment, StringComparer.OrdinalIgnoreCase)))
            {
                return null;
            }

            string authority = uri.GetLeftPart(UriPartial.Authority);

            string tenantUrl = authority + "/" + string.Join('/', segments);
            string siteUrl = $"{authority}/{segments[0]}/{segments[1]}";

            return new SharePointDocument(tenantUrl, siteUrl, segments[^1]);
        }

        /// <summary>
        /// The document URL.
        /// </summary>
        public string Url { get; init; } = Url;

        /// <summary>
        /// The URL of the site holding the document, made of the first two path segments.
        /// </summary>
        public string SiteUrl { get; init; } = SiteUrl;

        /// <summary>
        /// Leaf file name.
        /// </summary>
        public string FileName { get; init; } = FileName;
    }
}
