using System.Net.Http.Headers;
using System.Reflection;
using Lornetec.Dms.SharePoint.Resolution;
using Lornetec.Identity;
using Lornetec.Utilities.NetStandard;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Http.HttpClientLibrary;

namespace Lornetec.Dms.SharePoint.Graph;

/// <summary>
/// Builds a Graph SDK client whose IAccessTokenProvider is
/// driven by Lornetec.Identity.IAuthCoordinator.
/// </summary>
public sealed class GraphClientFactory : IGraphClientFactory
{
    private static readonly log4net.ILog Log =
        log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!);

    // Process-wide outbound token bucket shared by every Graph
    // client this factory builds.
    private static readonly OutboundTokenBucket OutboundBucket =
        new(capacity: 100_000, refillPerSecond: 10_000);

    // Process-wide handler shared by every Graph client this
    // factory builds, so connections are pooled across clients.
    private static readonly SocketsHttpHandler SharedHandler = new()
    {
        PooledConnectionLifetime = TimeSpan.FromMinutes(2),
    };

    private readonly IAuthCoordinator _auth;
    private readonly string? _graphBaseUrl;

    public GraphClientFactory(IAuthCoordinator auth, string? graphBaseUrl = null)
    {
        _auth = auth;
        _graphBaseUrl = graphBaseUrl;
    }

    /// <summary>
    /// Probes token availability, then builds a Graph client whose
    /// requests pass through the claims-challenge, outbound-throttle,
    /// user-agent and rate-limit handlers ahead of Kiota's default
    /// handlers.
    /// </summary>
    public async Task<GraphServiceClient> CreateAsync(
        IdentityAuthContext ctx,
        CancellationToken ct)
    {
        var tokenProvider = new GraphTokenProvider(_auth, ctx);
        var probe = await tokenProvider
            .ProbeAsync(ct)
            .ConfigureAwait(false);

        // A probe failure stops the client being built at all, so requests are never sent with a
        // provider that is already known to fail.
        if (!probe.Available)
        {
            // When the user would have to act but the context does
            // not allow interactive auth, no client is returned.
            if (probe.FailureReason is
                AuthFailureReason.ClaimsChallengeRequired or
                AuthFailureReason.NoCachedAccount &&
                !ctx.AllowInteractive)
            {
                // The method returns null here even though its type says non-null; callers have to
                // check for it.
                return null!;
            }

            throw new AuthRequiredException(
                probe.FailureReason ?? AuthFailureReason.Unknown,
                probe.FailureMessage ?? "SharePoint auth not available",
                probe.Cause);
        }

        var authProvider = new BaseBearerTokenAuthenticationProvider(tokenProvider);

        // Our handlers run first, in this order:
        //   1. IdentityAuthHandler — claims-challenge retry.
        //   2. OutboundTokenBucketHandler — waits on the shared
        //      outbound bucket.
        //   3. UserAgentHandler — adds the ISV User-Agent.
        //   4. RateLimitHandler.
        // Kiota's default handlers follow, then the shared handler.
        var kiotaHandlers = KiotaClientFactory.CreateDefaultHandlers();
        var pipeline = new List<DelegatingHandler>
        {
            new IdentityAuthHandler(_auth, ctx),
            new OutboundTokenBucketHandler(OutboundBucket),
            new UserAgentHandler(),
            new RateLimitHandler(),
        };
        pipeline.AddRange(kiotaHandlers);

        // ChainHandlersCollectionAndGetFirstLink links the pipeline in list order and ends at
        // SharedHandler; if it returns null, requests go straight to SharedHandler and skip every
        // handler above.
        HttpMessageHandler first = (HttpMessageHandler?)KiotaClientFactory.ChainHandlersCollectionAndGetFirstLink(
            SharedHandler, pipeline.ToArray()) ?? SharedHandler;

        // disposeHandler is false because SharedHandler and the chain ending in it are shared
        // process-wide; disposing this HttpClient must not close pooled connections other clients
        // still use.
        var client = new GraphServiceClient(new HttpClient(first, disposeHandler: false), authProvider);
        var adapter = client.RequestAdapter;
        if (adapter is not null)
            adapter.BaseUrl = _graphBaseUrl
                ?? Auth.SharePointCloudConfig.ResolveGraphBaseUrl();

        return client;
    }

    /// <summary>
    /// Supplies Graph tokens from the auth coordinator.
    /// </summary>
    private sealed class GraphTokenProvider(IAuthCoordinator auth, IdentityAuthContext ctx) : IAccessTokenProvider
    {
        public AllowedHostsValidator AllowedHostsValidator { get; } = new();

        /// <summary>
        /// Kiota bearer-token hook. When
        /// <paramref name="additionalAuthenticationContext"/> contains a
        /// <c>claims</c> entry, those claims are passed on to the auth
        /// coordinator as the claims challenge.
        /// </summary>
        public async Task<string> GetAuthorizationTokenAsync(
            Uri uri,
            Dictionary<string, object>? additionalAuthenticationContext = null,
            CancellationToken cancellationToken = default)
        {
            string? claimsChallenge = null;
            // Kiota puts a claims entry in this context after its own challenge handling; a value
            // that is not a string is ignored.
            if (additionalAuthenticationContext is not null &&
                additionalAuthenticationContext.TryGetValue("claims", out var rawClaims) &&
                rawClaims is string s)
            {
                claimsChallenge = s;
            }

            // The stored ctx is left as it is; a claims challenge affects only this one acquire.
            var callCtx = claimsChallenge is not null
                ? ctx with { ClaimsChallenge = claimsChallenge }
                : ctx;

            var result = await auth.AcquireAsync(
                Auth.SharePointScopes.Default,
                callCtx,
                cancellationToken)
            .ConfigureAwait(false);

            switch (result)
            {
                case Result<AuthResult, AuthFailureReason>.Success s0:
                    return s0.Value.AccessToken;
                case Result<AuthResult, AuthFailureReason>.CancelledResult:
                    // A cancel from the auth flow is raised as OperationCanceledException, even
                    // when the token has not been cancelled, so callers handle it like any other
                    // cancellation.
                    throw new OperationCanceledException(
                        "SharePoint auth cancelled by user",
                        cancellationToken);
                case Result<AuthResult, AuthFailureReason>.Failure f:
                    throw new AuthRequiredException(f.Reason, f.Message, f.Cause);
                default:
                    throw new AuthRequiredException(
                        AuthFailureReason.Unknown,
                        "Failed to acquire SharePoint token");
            }
        }

        /// <summary>
        /// Outcome of a token probe.
        /// </summary>
        public readonly record struct ProbeOutcome(
            bool Available,
            AuthFailureReason? FailureReason,
            string? FailureMessage,
            Exception? Cause);

        /// <summary>
        /// Acquires a token with this provider's context and reports
        /// whether that succeeded.
        /// </summary>
        public async Task<ProbeOutcome> ProbeAsync(CancellationToken ct)
        {
            var result = await auth.AcquireAsync(
                Auth.SharePointScopes.Default,
                ctx,
                ct)
            .ConfigureAwait(false);

            return result switch
            {
                Result<AuthResult, AuthFailureReason>.Success => new ProbeOutcome(true, null, null, null),
                Result<AuthResult, AuthFailureReason>.Failure f => new ProbeOutcome(false, f.Reason, f.Message, f.Cause),
                Result<AuthResult, AuthFailureReason>.CancelledResult => new ProbeOutcome(false, AuthFailureReason.Unknown, "auth cancelled", null),
                _ => new ProbeOutcome(false, AuthFailureReason.Unknown, "unknown probe outcome", null),
            };
        }
    }

    /// <summary>
    /// Largest request body that is buffered in memory so it can be
    /// re-sent after a claims challenge.
    /// </summary>
    private const int MaxBufferedRequestBodyBytes = 16 * 1024 * 1024;

    /// <summary>
    /// Buffers a request body in-memory when its length is known and
    /// under the cap, so the request can be retried after a claims
    /// challenge. Returns false when the body cannot or should not be
    /// buffered; the caller surfaces the original 401 unchanged in
    /// that case.
    /// </summary>
    internal static async Task<bool> TryBufferRequestBodyAsync(
        HttpRequestMessage request,
        CancellationToken ct)
    {
        // A request with no content, or content that is not a StreamContent, counts as buffered:
        // it either has nothing to re-send or can be read again as it stands.
        if (request.Content is not StreamContent streamContent) return true;
        // Without a declared length the size cannot be checked against the cap up front, so the
        // body is left streaming and a claims retry is given up.
        if (streamContent.Headers.ContentLength is not { } len) return false;
        // The cap is 16 * 1024 * 1024 = 16,777,216 bytes; a body of exactly that size is still
        // buffered.
        if (len > MaxBufferedRequestBodyBytes) return false;

        var bytes = await streamContent.ReadAsByteArrayAsync(ct)
            .ConfigureAwait(false);
        var buffered = new ByteArrayContent(bytes);
        foreach (var header in streamContent.Headers)
        {
            // Content-Length is skipped because ByteArrayContent works out its own length from the
            // buffered bytes.
            if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                continue;
            buffered.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }
        // The old stream content is disposed only after its headers are copied, since they are
        // read from it.
        streamContent.Dispose();
        request.Content = buffered;
        return true;
    }

    /// <summary>
    /// Adds the <c>ISV|Lornetec|ElraVan/&lt;version&gt;</c>
    /// User-Agent to outgoing requests.
    /// </summary>
    private sealed class UserAgentHandler : DelegatingHandler
    {
        /// <summary>
        /// The string is built once per process, on first use of this handler type.
        /// </summary>
        private static readonly string ISVUserAgent = BuildIsvUserAgent();

        private static string BuildIsvUserAgent()
        {
            // The informational version takes precedence; falls back
            // to the assembly version, then "unknown".
            var version =
                typeof(GraphClientFactory).Assembly
                    .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), inherit: false)
                    .OfType<AssemblyInformationalVersionAttribute>()
                    .FirstOrDefault()?.InformationalVersion
                ?? typeof(GraphClientFactory).Assembly.GetName().Version?.ToString()
                ?? "unknown";
            return $"ISV|Lornetec|ElraVan/{version}";
        }

        protected override Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Idempotent: don't stack our header if some upstream
            // step also set one.
            if (!request.Headers.UserAgent.Any(p =>
                    p.Product is { Name: "ElraVan" }))
            {
                request.Headers.TryAddWithoutValidation(
                    "User-Agent", ISVUserAgent);
            }
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// Waits on the shared outbound token bucket before sending each
    /// request.
    /// </summary>
    private sealed class OutboundTokenBucketHandler : DelegatingHandler
    {
        private readonly OutboundTokenBucket _bucket;

        public OutboundTokenBucketHandler(OutboundTokenBucket bucket)
        {
            _bucket = bucket;
        }

        protected override Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
            => DrainThenSendAsync(request, cancellationToken);

        private async Task<HttpResponseMessage> DrainThenSendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The wait happens before the send, and also for the claims retry, which goes back
            // through this handler.
            await _bucket.WaitAsync(cancellationToken).ConfigureAwait(false);
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Detects a 401 carrying a WWW-Authenticate
    /// <c>Bearer ... claims="..."</c> challenge, re-acquires the token
    /// with the claims stashed on the <see cref="IdentityAuthContext"/>,
    /// and re-sends the request once with the new token.
    /// </summary>
    private sealed class IdentityAuthHandler : DelegatingHandler
    {
        private readonly IAuthCoordinator _auth;
        private readonly IdentityAuthContext _ctx;

        public IdentityAuthHandler(
            IAuthCoordinator auth,
            IdentityAuthContext ctx)
        {
            _auth = auth;
            _ctx = ctx;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // The body is buffered before the first send, because a stream body is consumed by
            // that send and could not be re-read for the claims retry.
            var requestBodyBuffered = await TryBufferRequestBodyAsync(
                request, cancellationToken).ConfigureAwait(false);
            var response = await base.SendAsync(request, cancellationToken)
                .ConfigureAwait(false);

            if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized)
                return response;

            var claimsChallenge = ExtractClaimsChallenge(response.Headers.WwwAuthenticate);
            if (claimsChallenge is null)
                return response;

            if (!requestBodyBuffered)
            {
                Log.Warn("[sharepoint.auth.cae.challenge_received] body too large to buffer for in-handler retry; surfacing 401 to caller.");
                return response;
            }

            Log.Info("[sharepoint.auth.cae.challenge_received] re-acquiring");
            Lornetec.Dms.SharePoint.Telemetry.SharePointCounters.IncAuthClaimsChallenges();

            var callCtx = _ctx with { ClaimsChallenge = claimsChallenge };
            var acquire = await _auth.AcquireAsync(
                Auth.SharePointScopes.Default,
                callCtx,
                cancellationToken).ConfigureAwait(false);

            // If the claims re-acquire fails, the original 401 is returned to the caller and the
            // request is not re-sent.
            if (acquire is not Result<AuthResult, AuthFailureReason>.Success success)
                return response;

            // This check only logs; whatever it returns or throws, the retry still goes ahead with
            // the token from the claims acquire.
            await VerifySilentAcquireAsync(cancellationToken).ConfigureAwait(false);

            // The first response is disposed before the retry so its connection goes back to the
            // pool.
            response.Dispose();
            // A fresh message is built because an HttpRequestMessage that has already been sent
            // cannot be sent again.
            var retry = await CloneAsync(request)
                .ConfigureAwait(false);
            // The new token is set straight on the clone, overwriting the Authorization copied
            // from the original request.
            retry.Headers.Authorization = new AuthenticationHeaderValue(
                "Bearer", success.Value.AccessToken);
            // The retry is sent only once; a second 401 comes back to the caller without another
            // challenge round.
            return await base.SendAsync(retry, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// After a claims re-acquire, checks that a silent acquire now
        /// succeeds; only logs when it does not.
        /// </summary>
        private async Task VerifySilentAcquireAsync(CancellationToken cancellationToken)
        {
            try
            {
                var silent = await _auth.AcquireAsync(
                    Auth.SharePointScopes.Default,
                    _ctx with { AllowInteractive = false },
                    cancellationToken).ConfigureAwait(false);

                if (silent is not Result<AuthResult, AuthFailureReason>.Success)
                {
                    Log.Warn("Post-claims-acquire silent verification failed; cache may not yet hold the claims-challenged token (MSAL #4430). Next call will re-prompt.");
                }
            }
            catch (Exception ex)
            {
                Log.Warn($"Post-claims-acquire verification raised: {ex.Message}");
            }
        }

        private static string? ExtractClaimsChallenge(
            System.Net.Http.Headers.HttpHeaderValueCollection<AuthenticationHeaderValue> wwwAuth)
        {
            foreach (var h in wwwAuth)
            {
                if (!h.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
                    continue;
                // The parameter name is matched case-insensitively.
                var param = h.Parameter ?? string.Empty;
                const string claimsKey = "claims=";
                // Only the first claims entry in the first Bearer challenge that has one is used.
                var idx = param.IndexOf(claimsKey, StringComparison.OrdinalIgnoreCase);
                if (idx >= 0)
                {
                    // value may be quoted; strip leading/trailing
                    // quote chars
                    var q = param[(idx + claimsKey.Length)..]
                        .TrimStart('"');
                    var quote = q.IndexOf('"');
                    return quote >= 0 ? q[..quote] : q;
                }
            }
            return null;
        }

        private static async Task<HttpRequestMessage> CloneAsync(
            HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri)
            {
                Version = request.Version,
            };

            if (request.Content is not null)
            {
                // The content was buffered before the first send, so reading it again here gives
                // the same bytes.
                var content = await request.Content.ReadAsByteArrayAsync()
                    .ConfigureAwait(false);
                clone.Content = new ByteArrayContent(content);
                foreach (var header in request.Content.Headers)
                    clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            foreach (var header in request.Headers)
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);

            // Options are copied so that handlers further down the chain see the same per-request
            // options on the retry.
            foreach (var opt in request.Options)
                clone.Options.Set(new HttpRequestOptionsKey<object?>(opt.Key), opt.Value);

            return clone;
        }
    }
}
