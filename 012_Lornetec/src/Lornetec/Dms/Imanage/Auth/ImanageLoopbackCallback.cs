using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using log4net;

namespace Lornetec.Dms.Imanage.Auth
{
    /// <summary>
    /// RFC 8252 loopback redirect for the iManage Control Center OAuth flow.
    /// Owns the OS-level plumbing: picking an ephemeral port, binding a
    /// localhost <see cref="HttpListener"/> prefix, racing the user's
    /// browser callback against a cancellation token, validating the
    /// state echo, and rendering a "you can close this tab" page. Built so
    /// <see cref="ControlCenterOAuthClient.AuthenticateAsync"/> can do the
    /// surrounding orchestration (cancel-prior, generation counter,
    /// catch-with-classification) without inlining the listener loop.
    /// </summary>
    internal static class ImanageLoopbackCallback
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Reserves an ephemeral port by binding a throwaway
        /// <see cref="TcpListener"/> to <c>0</c> (OS assigns a free one),
        /// reading the assigned port, and immediately releasing the
        /// socket. There is a small race window between this binder
        /// socket closing and <see cref="HttpListener.Start"/> re-binding —
        /// <see cref="BindLoopbackListener"/> retries on collision.
        /// </summary>
        public static int PickFreePort()
        {
            // Binding to port 0 on IPAddress.Loopback lets the OS choose a free port on the
            // loopback interface only.
            using var sock = new TcpListener(IPAddress.Loopback, 0);
            sock.Start();
            var port = ((IPEndPoint)sock.LocalEndpoint).Port;
            // The socket must be released before HttpListener can bind the same port, and this is
            // where the race window opens.
            sock.Stop();
            return port;
        }

        /// <summary>
        /// Builds the loopback redirect URI for a given port. IdP-side
        /// auto-provisioning relies on this exact string being on the
        /// allowlist (production wildcard <c>http://localhost:*/</c>), so
        /// keep the form stable.
        /// </summary>
        public static string BuildRedirectUri(int port) => $"http://localhost:{port}/";

        /// <summary>
        /// Binds an <see cref="HttpListener"/> to a fresh ephemeral port,
        /// retrying on collision up to <paramref name="maxAttempts"/> times.
        /// The pick-then-bind window is a real race: between
        /// <see cref="PickFreePort"/>'s short-lived <see cref="TcpListener"/>
        /// closing and <see cref="HttpListener.Start"/> re-binding, any
        /// other process could claim the port. <see cref="HttpListenerException"/>
        /// is the canonical signal — retry without leaving an exception to
        /// bubble up to the caller. Non-bind exceptions propagate immediately.
        /// Disposes the attempt's listener on failure so we don't leak
        /// half-bound sockets.
        /// </summary>
        public static (HttpListener Listener, int Port) BindLoopbackListener(int maxAttempts = 5)
        {
            // Each attempt picks a new port rather than retrying the same one, since a port lost
            // in the race is likely still held. With the default of 5, after five
            // HttpListenerExceptions the loop ends in the InvalidOperationException below.
            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                var port = PickFreePort();
                var listener = new HttpListener();
                // The prefix is the same string later sent as redirect_uri, so the port in the
                // listener and the URI the IdP redirects to cannot drift apart.
                listener.Prefixes.Add(BuildRedirectUri(port));
                try
                {
                    listener.Start();
                    return (listener, port);
                }
                catch (HttpListenerException)
                {
                    // Port already bound between PickFreePort closing its
                    // transient TcpListener and our HttpListener binding.
                    // Don't let the exception propagate — try again.
                    try { listener.Close(); } catch { }
                    Log.Debug($"iManage auth: port {port} claimed before HttpListener could bind, retrying ({attempt + 1}/{maxAttempts}).");
                }
                catch
                {
                    // Any other exception (configuration error, ObjectDisposed
                    // etc.) isn't a bind race — propagate so callers can see
                    // the real problem instead of us masking it as "couldn't
                    // secure a port after N tries."
                    try { listener.Close(); } catch { }
                    throw;
                }
            }

            throw new InvalidOperationException(
                "Could not bind to a loopback port for the iManage OAuth callback.");
        }

        /// <summary>
        /// Defense-in-depth state comparison. The listener is loopback-
        /// bound and the redirect_uri is exact-matched against an
        /// IdP-pinned prefix, so realistic moves to complete the flow
        /// are already gated by the random port + loopback bind; the
        /// explicit state echo adds the canonical "response-to-our-
        /// specific-request" check on top. Constant-time comparison
        /// to avoid lightweight timing oracles.
        /// </summary>
        private static bool StateMatches(string actual, string expected)
        {
            // A length mismatch returns early and leaks only the length, not the content; state
            // values of equal length still get the fixed-time byte comparison below.
            if (actual.Length != expected.Length) return false;
            var actualBytes = Encoding.UTF8.GetBytes(actual);
            var expectedBytes = Encoding.UTF8.GetBytes(expected);
            // Equal UTF-16 lengths can still give different UTF-8 byte counts, and FixedTimeEquals
            // returns false for spans of unequal length, so this check makes that case explicit.
            if (actualBytes.Length != expectedBytes.Length) return false;
            return CryptographicOperations.FixedTimeEquals(actualBytes, expectedBytes);
        }

        /// <summary>
        /// Tries to extract <c>code</c> (and check <c>state</c>) from a
        /// callback URL the listener captured. Returns a <see cref="CodeResult"/>
        /// carrying either the captured code or an Error explaining why the
        /// callback was rejected. Non-matching URLs (different prefix,
        /// missing params, malformed) are treated as not-our-callback and
        /// the caller should loop to wait for the next request.
        /// </summary>
        public static CodeResult? TryCaptureCode(string url, string expectedRedirectUri, string expectedState)
        {
            try
            {
                if (!url.StartsWith(expectedRedirectUri, StringComparison.OrdinalIgnoreCase))
                    return null;

                var uri = new Uri(url);
                var query = HttpUtility.ParseQueryString(uri.Query);

                var actualState = query["state"];
                // The state is checked before error or code is read, so a redirect carrying a
                // plausible error but the wrong state is ignored (null, keep waiting) instead of
                // ending the sign-in with a failure.
                if (string.IsNullOrEmpty(actualState) || !StateMatches(actualState, expectedState))
                {
                    Log.Warn("iManage auth: ignoring loopback request with missing or mismatched state.");
                    return null;
                }

                var error = query["error"];
                if (!string.IsNullOrEmpty(error))
                {
                    Log.Warn("iManage auth: OAuth error in redirect: " + error);
                    return new CodeResult(null, "OAuth error: " + error);
                }

                var code = query["code"];
                if (!string.IsNullOrEmpty(code))
                {
                    return new CodeResult(code, null);
                }
            }
            catch
            {
                // Malformed URL etc. — treated as not our callback.
            }

            // A request carrying a matching state but neither error nor code also lands here, so
            // one stray hit on the port cannot end the attempt.
            return null;
        }

        /// <summary>
        /// Binds a loopback listener and wraps it in a <see cref="Session"/>
        /// carrying the matching redirect URI.
        /// </summary>
        public static Session Bind()
        {
            // Bind is synchronous, so a failure to bind reaches the caller as an exception before
            // any wait begins.
            var (listener, port) = BindLoopbackListener(5);
            return new Session(listener, BuildRedirectUri(port));
        }

        /// <summary>
        /// Outcome of one loopback callback: either the captured
        /// authorization code or an error message.
        /// </summary>
        public readonly record struct CodeResult(string? Code, string? Error);

        /// <summary>
        /// Owns one bound <see cref="HttpListener"/> for the duration of one
        /// in-browser sign-in attempt. Created via <see cref="Bind"/>
        /// — which is NOT async, so a socket-exhaustion failure surfaces
        /// synchronously at the caller's <c>try/catch</c> with no orphan
        /// <c>Task</c> complication.
        /// </summary>
        /// <remarks>
        /// Steps the caller through the lifecycle:
        /// <list type="number">
        /// <item><see cref="Bind"/> — bind loopback socket, return session</item>
        /// <item><see cref="RedirectUri"/> — surface the bound URI to the OAuth handler</item>
        /// <item><see cref="AwaitCallbackAsync"/> — wait for the IdP's redirect to the bound URI</item>
        /// <item><see cref="Dispose"/> — stop and close the listener (idempotent)</item>
        /// </list>
        /// The internal helper <c>AbortFromCancellationCallback</c> is shared
        /// between the cancel registration (fires from arbitrary threads when
        /// the cancel triggers) and the post-capture finally path (suppresses
        /// itself once the callback's been captured).
        /// </remarks>
        internal sealed class Session : IDisposable
        {
            private readonly HttpListener _listener;
            private int _disposed;
            private int _callbackCaptured;

            /// <summary>The full loopback URI (e.g. <c>"http://localhost:54321/"</c>) the OAuth client passes to <c>/authorize</c>.</summary>
            public string RedirectUri { get; }

            internal Session(HttpListener listener, string redirectUri)
            {
                _listener = listener;
                RedirectUri = redirectUri;
            }

            /// <summary>
            /// Blocks until the loopback ports receive the IdP's redirect
            /// matching <paramref name="expectedState"/>, or returns an
            /// error <see cref="CodeResult"/> on cancel / listener exception
            /// / failed state echo. On success, renders an HTML page to the
            /// user's browser that auto-closes after a short delay.
            /// </summary>
            public async Task<CodeResult> AwaitCallbackAsync(string expectedState, string endpointDisplay, CancellationToken ct)
            {
                using var ctReg = ct.Register(AbortFromCancellationCallback);

                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx;
                        try
                        {
                            ctx = await _listener.GetContextAsync().ConfigureAwait(false);
                        }
                        catch (HttpListenerException) when (ct.IsCancellationRequested)
                        {
                            return new CodeResult(null, "Sign-in cancelled.");
                        }
                        catch (ObjectDisposedException) when (ct.IsCancellationRequested)
                        {
                            return new CodeResult(null, "Sign-in cancelled.");
                        }

                        // A null Url becomes an empty string, which fails the prefix check and is
                        // treated like any other non-callback request.
                        var capture = TryCaptureCode(ctx.Request.Url?.ToString() ?? "", RedirectUri, expectedState);
                        if (capture is { } captured)
                        {
                            // From this point the post-callback Stop() inside
                            // `finally` is what closes the listener — the
                            // cancellation registration must no-op so the
                            // listener has a chance to flush the response.
                            Volatile.Write(ref _callbackCaptured, 1);
                            // Disposing the registration waits for an already-running
                            // AbortFromCancellationCallback to finish, so once this returns,
                            // cancellation can no longer stop the listener while the page is
                            // written.
                            ctReg.Dispose();
                            await RenderResultPageAsync(ctx.Response, captured, endpointDisplay).ConfigureAwait(false);
                            return captured;
                        }

                        // Listener port may serve favicon.ico, prefetch, etc.
                        // Mark the response and keep listening for the real
                        // redirect.
                        try { ctx.Response.StatusCode = 400; ctx.Response.Close(); }
                        catch { }
                    }
                }
                catch (Exception ex) when (!ct.IsCancellationRequested)
                {
                    Log.Error("iManage auth: loopback listener failed.", ex);
                    return new CodeResult(null, "Loopback listener failed: " + ex.Message);
                }
            }

            public void Dispose()
            {
                // Interlocked.Exchange makes Dispose idempotent and safe to race with itself; only
                // the first call stops and closes the listener.
                if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
                try { if (_listener.IsListening) _listener.Stop(); } catch { }
                try { _listener.Close(); } catch { }
            }

            /// <summary>
            /// Stops + closes the listener when the ambient cancellation
            /// token fires, unblocking a pending <see cref="AwaitCallbackAsync"/>
            /// so the sign-in attempt can exit promptly. Suppressed when a
            /// callback was captured: the captured-callback path runs the
            /// HTTP success response writer and lets the caller's
            /// <c>finally Dispose</c> close the listener.
            /// </summary>
            private void AbortFromCancellationCallback()
            {
                // Set just before ctReg.Dispose in AwaitCallbackAsync. A cancel that arrives after
                // capture must leave the listener open so the result page can still be written.
                if (Volatile.Read(in _callbackCaptured) != 0)
                {
                    return;
                }

                // Close follows Stop so that a pending GetContextAsync fails with
                // HttpListenerException or ObjectDisposedException, which the cancel-filtered
                // catches turn into "Sign-in cancelled.".
                try { _listener.Stop(); _listener.Close(); } catch { }
            }
        }

        /// <summary>
        /// Renders a small HTML page to the user's browser after the loopback
        /// callback, with an auto-close <c>setTimeout</c>. The dialog can't
        /// pop in front of the IdP login page (third-party origin), so the
        /// browser can't be silently raised after the fact; the
        /// auto-close hides that limitation by closing the IdP tab a beat
        /// after the callback returns. Failures writing the page are
        /// swallowed — a render failure shouldn't mask a successful
        /// token exchange. Strings come from
        /// <see cref="Culture.Messages"/>, escaped with
        /// <see cref="HttpUtility.HtmlEncode"/> before injection.
        /// </summary>
        private static async Task RenderResultPageAsync(HttpListenerResponse resp, CodeResult result, string endpointDisplay)
        {
            // Pick the title + body by outcome. Endpoint substitution mirrors
            // the legacy top-level "{0}" formatting.
            var title = result.Error == null
                ? Lornetec.Culture.Messages.Imanage_SystemBrowserSignin_Success_Title
                : Lornetec.Culture.Messages.Imanage_SystemBrowserSignin_Failure_Title;

            var bodyRaw = result.Error == null
                ? Lornetec.Culture.Messages.Imanage_SystemBrowserSignin_Success_Body
                : Lornetec.Culture.Messages.Imanage_SystemBrowserSignin_Failure_Body;

            // endpointDisplay is substituted before HtmlEncode runs below, so it is escaped
            // together with the message text.
            var body = bodyRaw.Replace("{0}", endpointDisplay);

            var html =
"<!doctype html><html><head><meta charset=\"utf-8\"><title>" +
                HttpUtility.HtmlEncode(title) +
"</title><style>" +
 "body{" +
   "font-family:-apple-system,Segoe UI,Roboto,sans-serif;" +
   "display:flex;align-items:center;justify-content:center;" +
   "min-height:100vh;margin:0;" +
   "background:#f5f5f5;color:#222" +
 "}" +
 ".card{" +
   "background:#fff;padding:32px 40px;border-radius:8px;" +
   "box-shadow:0 2px 12px rgba(0,0,0,.08);text-align:center;max-width:420px" +
 "}" +
 "h1{font-size:20px;margin:0 0 12px}" +
 "p{margin:0;color:#555}" +
"</style></head><body><div class=\"card\">" +
"<h1>" + HttpUtility.HtmlEncode(title) + "</h1>" +
"<p>" + HttpUtility.HtmlEncode(body) + "</p>" +
"</div>" +
"<script>setTimeout(function(){try{window.close()}catch(e){}},500);</script>" +
"</body></html>";

            var bytes = Encoding.UTF8.GetBytes(html);
            // The failure page is sent with 400 when the IdP returned an error, so the browser
            // sees a non-success status. Success gets 200.
            resp.StatusCode = result.Error == null ? 200 : 400;
            resp.ContentType = "text/html; charset=utf-8";
            // ContentLength64 is set from the UTF-8 byte count, not the string length, because the
            // page may contain non-ASCII localized text.
            resp.ContentLength64 = bytes.Length;
            // no-store and no-cache keep the browser from caching a page served at a URL that
            // carries the authorization code.
            resp.Headers["Cache-Control"] = "no-store";
            resp.Headers["Pragma"] = "no-cache";
            resp.Headers["X-Content-Type-Options"] = "nosniff";
            try
            {
                await resp.OutputStream.WriteAsync(bytes.AsMemory(0, bytes.Length)).ConfigureAwait(false);
            }
            catch
            {
                // Browser may have already navigated away — nothing to do
                // about it; the token exchange has already succeeded.
            }
            finally
            {
                // The response is closed even if the write failed, so the connection is released
                // before the session is disposed.
                try { resp.Close(); } catch { }
            }
        }
    }
}
