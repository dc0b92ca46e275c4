/*
 * Gets iManage OAuth tokens and the signed-in user's identity over HTTP. Interactive login takes
 * one of two paths. If an injected embedded browser exists, it returns the authorization code
 * directly; otherwise the system browser is launched and a loopback listener waits for the
 * redirect. Both paths end in the same code-for-token POST. Refresh posts a refresh_token grant to
 * the same token endpoint, and both token requests share ParseTokenResponse and
 * ExtractErrorDescription. The synchronous wrappers block on the async methods, and interactive
 * login can be routed through the host's UI pump.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using Lornetec.Dms.Imanage.Http;
using Newtonsoft.Json.Linq;
using log4net;

namespace Lornetec.Dms.Imanage.Auth;

/// <summary>
/// - Interactive browser-based login (OAuth 2.0 authorization code with PKCE)
/// - Refresh token exchange
/// - User identity lookup
/// </summary>
internal sealed class ImanageOAuthClient : IImanageOAuthClient
{
    private static readonly ILog LOG = LogManager.GetLogger(typeof(ImanageOAuthClient));
    /// <summary>
    /// Used only by the system-browser path. The clock starts before the browser is launched and
    /// still runs during the token exchange, because the linked token is passed on to it.
    /// </summary>
    private static readonly TimeSpan LOGIN_TIMEOUT = TimeSpan.FromMinutes(3);

    private readonly IImanageAuthBrowser _embeddedAuthBrowser;
    private readonly IImanageSystemBrowserConfirmer _confirmer;
    private readonly IImanageOAuthPolicy _policy;
    private readonly IImanageLoginUiPump _uiPump;

    /// <summary>
    /// The host injects its UI implementations through this constructor.
    /// </summary>
    public ImanageOAuthClient(
        System.Collections.Generic.IEnumerable<IImanageAuthBrowser> embeddedAuthBrowsers = null,
        IImanageSystemBrowserConfirmer confirmer = null,
        IImanageOAuthPolicy policy = null,
        IImanageLoginUiPump uiPump = null)
    {
        // Only the first embedded browser is kept. A null or empty sequence leaves it null, which
        // sends every interactive login to the system browser.
        _embeddedAuthBrowser = embeddedAuthBrowsers?.FirstOrDefault();
        _confirmer = confirmer;
        _policy = policy;
        _uiPump = uiPump;
    }

    public async Task<ImanageResponse<ImanageTokenBundle>> InteractiveLoginAsync(string endpointUrl, string clientId, CancellationToken ct = default)
    {
        try
        {
            // A null policy does not force the system browser, so an injected embedded browser is
            // used unless the policy explicitly sets UseSystemBrowserForSignin.
            if (_embeddedAuthBrowser != null && _policy?.UseSystemBrowserForSignin != true)
            {
                LOG.Info($"iManage OAuth: starting embedded browser login (client_id={clientId})");
                // Run is synchronous and has no timeout here; it blocks the caller until it yields
                // the code, verifier and redirect URI.
                var (code, codeVerifier, redirectUri) = _embeddedAuthBrowser.Run(endpointUrl, clientId);
                LOG.Info("iManage OAuth: authorization code received, exchanging for tokens...");
                return await ExchangeCodeForTokenAsync(endpointUrl, clientId, code, codeVerifier, redirectUri, ct).ConfigureAwait(false);
            }

            return await InteractiveLoginViaSystemBrowserAsync(endpointUrl, clientId, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Also catches exceptions thrown by ExchangeCodeForTokenAsync or by cancellation
            // during it, so callers always get a failure response rather than an exception.
            LOG.Error("Interactive iManage login failed.", ex);
            return ImanageResponse.Failure<ImanageTokenBundle>($"Interactive login failed: {ex.Message}");
        }
    }

    /// <summary>
    /// System-browser PKCE flow. The loopback listener is bound before the browser is launched;
    /// AwaitCallbackAsync is the awaitable park.
    /// </summary>
    private async Task<ImanageResponse<ImanageTokenBundle>> InteractiveLoginViaSystemBrowserAsync(string endpointUrl, string clientId, CancellationToken ct)
    {
        // Asked before any PKCE values or listener are created, so a decline leaves nothing to
        // clean up.
        if (!MaybeConfirmSystemBrowserSignin(endpointUrl))
        {
            LOG.Info("iManage OAuth: user cancelled system-browser sign-in confirmation.");
            return ImanageResponse.Failure<ImanageTokenBundle>("Sign-in cancelled.");
        }

        var pkce = ImanagePkceParameters.Generate();

        ImanageLoopbackCallback.Session session;
        try
        {
            // Bound first because the redirect URI embedded in the authorize URL comes from the
            // session.
            session = ImanageLoopbackCallback.Bind();
        }
        catch (Exception ex)
        {
            LOG.Error("iManage OAuth: failed to bind loopback listener.", ex);
            return ImanageResponse.Failure<ImanageTokenBundle>($"Failed to bind loopback listener: {ex.Message}");
        }

        // Disposing the session releases the listener on every return below, including the early
        // failures.
        using (session)
        {
            var redirectUri = session.RedirectUri;
            var authorizeUrl = pkce.BuildAuthorizeUrl(endpointUrl, clientId, redirectUri);

            LOG.Info($"iManage OAuth: starting system-browser login (endpoint={endpointUrl}, client_id={clientId})");

            // Only an absolute HTTPS authorize URL is handed to the browser.
            if (!Uri.TryCreate(authorizeUrl, UriKind.Absolute, out var authorizeUri) || authorizeUri.Scheme != Uri.UriSchemeHttps)
            {
                // authorizeUri is null when parsing failed, hence the fallback text.
                LOG.Error($"iManage OAuth: refusing non-HTTPS authorize URL (scheme={authorizeUri?.Scheme ?? "<unparseable>"}).");
                return ImanageResponse.Failure<ImanageTokenBundle>("Invalid authorize URL.");
            }

            // Hard ceiling on the whole login — if the user disappears with the browser open, we want to
            // fail clean rather than hang.
            using var timeoutCts = new CancellationTokenSource(LOGIN_TIMEOUT);

            // Launch failures return before any wait handle is created, so the host's waiting UI
            // is never started.
            try
            {
                // UseShellExecute hands the URL to the default handler for https links.
                Process.Start(new ProcessStartInfo { FileName = authorizeUrl, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LOG.Error("iManage OAuth: failed to launch system browser.", ex);
                return ImanageResponse.Failure<ImanageTokenBundle>($"Failed to launch system browser: {ex.Message}");
            }

            // The no-op instance stands in when no confirmer is injected, so the linked source
            // below always has a third token. The handle is disposed when the method exits on any
            // path.
            var waitHandle = _confirmer?.BeginWaiting(endpointUrl) ?? NoopImanageLoginWaitHandle.Instance;
            using var waitHandleLifetime = waitHandle;

            // The caller, the timeout and the host's wait handle can each cancel the wait.
            using var awaitCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token, waitHandle.CancellationToken);
            // The session checks the callback against pkce.State and returns either a Code or an
            // Error.
            var result = await session.AwaitCallbackAsync(pkce.State, endpointUrl, awaitCts.Token).ConfigureAwait(false);

            // An empty code counts as failure even when no error was reported.
            if (result.Error != null || string.IsNullOrEmpty(result.Code))
            {
                string failureMessage;
                // Timeout is checked before host cancellation. If only the caller's token fired,
                // the message falls through to result.Error or the generic text. For example, if
                // the user cancels in the host's wait UI, the wait-handle token fires and the
                // result is "Sign-in cancelled."
                if (timeoutCts.IsCancellationRequested)
                    failureMessage = $"Interactive login timed out waiting for the system browser.";
                else if (waitHandle.CancellationToken.IsCancellationRequested)
                    failureMessage = "Sign-in cancelled.";
                else
                    failureMessage = result.Error ?? "Sign-in failed.";

                return ImanageResponse.Failure<ImanageTokenBundle>(failureMessage);
            }

            LOG.Info("iManage OAuth: system-browser callback received, exchanging code for tokens...");
            // Passing awaitCts.Token keeps the timeout and host cancellation in force during the
            // POST. Cancellation there throws, and the catch in InteractiveLoginAsync turns it
            // into a failure.
            return await ExchangeCodeForTokenAsync(endpointUrl, clientId, result.Code, pkce.CodeVerifier, redirectUri, awaitCts.Token).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Asks the user whether to open the system browser for OAuth. Returns false if the user declined.
    /// "Don't ask again" is persisted through <see cref="IImanageOAuthPolicy"/>; without a policy it is
    /// only logged and the next sign-in asks again.
    /// </summary>
    private bool MaybeConfirmSystemBrowserSignin(string endpointUrl)
    {
        // A stored skip preference wins before the confirmer is consulted.
        if (_policy?.SkipSystemBrowserConfirm == true)
            return true;

        var confirmer = _confirmer;
        // With no confirmer, sign-in proceeds without asking.
        if (confirmer == null)
            return true;

        var result = confirmer.Confirm(endpointUrl);
        // The preference is stored only together with a confirmation, so declining with "don't ask
        // again" ticked still asks next time.
        if (result.Confirmed && result.DontAskAgain)
        {
            if (_policy != null)
            {
                _policy.SkipSystemBrowserConfirm = true;
            }
            else
            {
                LOG.Debug("iManage OAuth: user chose 'don't ask again' but no policy is injected; preference cannot be persisted.");
            }
        }

        return result.Confirmed;
    }

    public async Task<ImanageResponse<ImanageTokenBundle>> RefreshAccessTokenAsync(string endpointUrl, string clientId, string refreshToken, CancellationToken ct = default)
    {
        try
        {
            var tokenUrl = NormalizeTokenEndpoint(endpointUrl);

            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
                ["client_id"] = clientId
            });

            using var response = await ImanageHttpTransport.Client.PostAsync(tokenUrl, form, ct).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

            // The full body goes to the log, while the returned message carries only the extracted
            // description.
            if (!response.IsSuccessStatusCode)
            {
                LOG.Warn($"Token refresh failed: HTTP {(int)response.StatusCode} - {body}");
                return ImanageResponse.Failure<ImanageTokenBundle>(
                    $"Token refresh failed (HTTP {(int)response.StatusCode}): {ExtractErrorDescription(body)}");
            }

            // Malformed JSON or a non-numeric expires_in throws here and lands in the catch below.
            return ParseTokenResponse(body);
        }
        catch (Exception ex)
        {
            LOG.Error("Token refresh failed.", ex);
            return ImanageResponse.Failure<ImanageTokenBundle>($"Token refresh failed: {ex.Message}");
        }
    }

    public async Task<string> GetUserIdentityAsync(string endpointUrl, string accessToken, CancellationToken ct = default)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, endpointUrl.TrimEnd('/') + "/api");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            using var response = await ImanageHttpTransport.Client.SendAsync(request, ct).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // The logged body is cut to its first 500 characters.
                LOG.Warn($"iManage /api returned HTTP {(int)response.StatusCode}: {(body.Length > 500 ? body[..500] + "..." : body)}");
                return null;
            }

            var root = JObject.Parse(body);

            // The user block is nested under data.user; the data root is the fallback.
            var userBlock = root["data"]?["user"] as JObject;

            // If data.user is missing or has no usable key, the data object is searched instead.
            // If data is not an object, ExtractIdentity receives null and returns null.
            var identity = (userBlock != null ? ExtractIdentity(userBlock) : null)
                ?? ExtractIdentity(root["data"] as JObject);

            if (identity == null)
            {
                // Only key names are logged, not values; the list is empty when data.user is
                // absent.
                var keys = userBlock?.Properties().Select(p => p.Name) ?? Enumerable.Empty<string>();
                LOG.Info($"iManage /api 200 but no usable identity key. data.user keys: [{string.Join(", ", keys)}]");
            }

            return identity;
        }
        catch (Exception ex)
        {
            LOG.Warn("Could not retrieve iManage user identity.", ex);
            return null;
        }
    }

    /// <summary>
    /// Identity keys in priority order, shared by the data.user block and the data root lookup in
    /// <see cref="GetUserIdentityAsync"/>.
    /// </summary>
    private static readonly string[] IDENTITY_KEYS = new[] { "email", "email_address", "name", "display_name" };

    /// <summary>
    /// Returns the first non-blank value in key order. For example, {"email":"", "name":"Ann"}
    /// yields "Ann". It returns null for a null object or when no key matches.
    /// </summary>
    private static string ExtractIdentity(JObject obj)
    {
        if (obj == null) return null;
        foreach (var key in IDENTITY_KEYS)
        {
            // Non-string tokens such as numbers come back as their text form.
            var value = obj[key]?.ToString();
            if (!string.IsNullOrWhiteSpace(value)) return value;
        }
        return null;
    }

    /// <summary>
    /// Nothing is caught here; HTTP, parse and cancellation errors propagate to
    /// InteractiveLoginAsync.
    /// </summary>
    private static async Task<ImanageResponse<ImanageTokenBundle>> ExchangeCodeForTokenAsync(
        string endpointUrl,
        string clientId,
        string code,
        string codeVerifier,
        string redirectUri,
        CancellationToken ct)
    {
        var tokenUrl = NormalizeTokenEndpoint(endpointUrl);

        var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["code"] = code,
            ["redirect_uri"] = redirectUri,
            ["client_id"] = clientId,
            ["code_verifier"] = codeVerifier
        });

        LOG.Info($"iManage OAuth: token exchange POST → {tokenUrl}");
        using var response = await ImanageHttpTransport.Client.PostAsync(tokenUrl, form, ct).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            // Logged at Error here, while a failed refresh logs at Warn.
            LOG.Error($"Token exchange failed: HTTP {(int)response.StatusCode} - {body}");
            return ImanageResponse.Failure<ImanageTokenBundle>(
                $"Token exchange failed (HTTP {(int)response.StatusCode}): {ExtractErrorDescription(body)}");
        }

        LOG.Info($"iManage OAuth: token exchange succeeded.");
        return ParseTokenResponse(body);
    }

    /// <summary>
    /// The pump receives the whole async login as a delegate. Without a pump, the caller's thread
    /// blocks until login finishes, with no cancellation token.
    /// </summary>
    public ImanageResponse<ImanageTokenBundle> InteractiveLogin(string endpointUrl, string clientId)
    {
        if (_uiPump != null)
        {
            return _uiPump.Run(() => InteractiveLoginAsync(endpointUrl, clientId));
        }

        return InteractiveLoginAsync(endpointUrl, clientId).GetAwaiter().GetResult();
    }

    public ImanageResponse<ImanageTokenBundle> RefreshAccessToken(string endpointUrl, string clientId, string refreshToken)
    {
        // No cancellation is possible through this wrapper; errors still arrive as a failure
        // response.
        return RefreshAccessTokenAsync(endpointUrl, clientId, refreshToken).GetAwaiter().GetResult();
    }

    public string GetUserIdentity(string endpointUrl, string accessToken)
    {
        // Returns null on any failure, as the async version does.
        return GetUserIdentityAsync(endpointUrl, accessToken).GetAwaiter().GetResult();
    }

    private static ImanageResponse<ImanageTokenBundle> ParseTokenResponse(string json)
    {
        var root = JObject.Parse(json);

        var accessToken = root["access_token"]?.ToString();
        var refreshToken = root["refresh_token"]?.ToString();
        // A missing expires_in defaults to 1800 seconds (30 minutes).
        var expiresIn = root["expires_in"]?.Value<int>() ?? 1800;

        // An access token is required, while a refresh token is optional.
        if (string.IsNullOrEmpty(accessToken))
        {
            return ImanageResponse.Failure<ImanageTokenBundle>("Token response missing access_token.");
        }

        // A missing refresh token becomes an empty string. Expiry is counted from the local clock
        // at parse time; for example, expires_in 3600 means one hour from now.
        var bundle = new ImanageTokenBundle
        {
            AccessToken = accessToken,
            RefreshToken = refreshToken ?? string.Empty,
            AccessTokenExpiresAtUtc = DateTimeOffset.UtcNow.AddSeconds(expiresIn)
        };

        return ImanageResponse.Success(bundle);
    }

    private static string NormalizeTokenEndpoint(string endpointUrl)
    {
        // Only trailing slashes are trimmed, so any path in the endpoint is kept before the token
        // suffix.
        return endpointUrl.TrimEnd('/') + "/auth/oauth2/token";
    }

    private static string ExtractErrorDescription(string body)
    {
        try
        {
            var root = JObject.Parse(body);
            // Prefers error_description, then error, then the raw body. A body that is not a JSON
            // object is returned unchanged by the catch.
            return root["error_description"]?.ToString() ?? root["error"]?.ToString() ?? body;
        }
        catch
        {
            return body;
        }
    }
}
