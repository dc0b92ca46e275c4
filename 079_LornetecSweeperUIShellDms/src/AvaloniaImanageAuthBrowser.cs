/*
 * Runs an interactive iManage OAuth sign-in in an embedded browser window and returns the
 * authorization code with its PKCE verifier and redirect URI. Run builds the authorize URL, then
 * blocks its caller until the window closes. On the UI thread it pumps a nested dispatcher frame;
 * from any other thread it posts window creation to the UI thread and waits on a task. The window
 * watches navigations for the loopback redirect URI and records the first code or error it sees.
 * It closes itself on that result, on a hard timeout or when the user closes it, and the caller
 * then reads its Result.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;
using log4net;
using WebViewControl;

namespace Lornetec.Sweeper.UI.Shell.Dms
{
    /// <summary>
    /// Avalonia sign-in modal for iManage. Hosts a <see cref="WebView"/>
    /// inside its own top-level window, hooks <see cref="WebView.BeforeNavigate"/> to
    /// intercept the OAuth callback URL, and exits once an authorization code or terminal
    /// error has been captured. The window is sized 800x700.
    /// </summary>
#pragma warning disable CA2000 // WebView is added to the window's content; the window is disposed
    // in OnClosed and Dispose.
    [SuppressMessage(
        "Reliability",
        "CA2000:Dispose objects before losing scope",
        Justification = "WebView is wired into the window's Content and disposed on window close.")]
    internal sealed class AvaloniaImanageAuthBrowser : IImanageAuthBrowser
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AvaloniaImanageAuthBrowser));
        /// <summary>
        /// Lifetime of the sign-in window: its CancellationTokenSource fires after this span and
        /// closes the window, which Run then reports as a TimeoutException.
        /// </summary>
        private static readonly TimeSpan TimeoutDefault = TimeSpan.FromMinutes(3);
        /// <summary>
        /// Added to TimeoutDefault only when waiting from a non-UI thread, giving a 210-second cap
        /// (180 + 30) so a slow dispatcher does not cut off a window still inside its own 3-minute
        /// timeout.
        /// </summary>
        private static readonly TimeSpan UiDispatchGrace = TimeSpan.FromSeconds(30);

        private readonly IDmsDialogBrowserSetup _browserSetup;

        public AvaloniaImanageAuthBrowser(IDmsDialogBrowserSetup browserSetup)
        {
            _browserSetup = browserSetup;
        }

        /// <summary>
        /// Blocks until the window closes. It throws InvalidOperationException when the window
        /// reports an error, and TimeoutException when there is neither a code nor an error, which
        /// covers user cancel as well as timeout.
        /// </summary>
        public (string code, string codeVerifier, string redirectUri) Run(
            string endpointUrl,
            string clientId)
        {
            // Fresh PKCE values and a free loopback port are made on every call, so the returned
            // verifier and redirect URI belong only to this attempt and must be sent with this
            // code.
            ImanagePkceParameters pkce = ImanagePkceParameters.Generate();
            int port = ImanageLoopbackCallback.PickFreePort();
            string redirectUri = ImanageLoopbackCallback.BuildRedirectUri(port);
            string authorizeUrl = pkce.BuildAuthorizeUrl(
                endpointUrl, clientId, redirectUri);

            Log.Info($"iManage auth: opening CefGlue browser (endpoint={endpointUrl}, client_id={clientId})");

            (string code, string error) = ShowOnUiThread(
                authorizeUrl,
                redirectUri,
                pkce.State);

            // Error is checked before code, so a result carrying both is treated as a failure.
            if (!string.IsNullOrEmpty(error))
            {
                throw new InvalidOperationException(error);
            }

            if (string.IsNullOrEmpty(code))
            {
                throw new TimeoutException("Authorization was cancelled or timed out.");
            }

            return (code, pkce.CodeVerifier, redirectUri);
        }

        /// <summary>
        /// Picks how to wait for the window's result. Both paths return (null, error) when the
        /// window cannot be created, and (null, null) when it closes without a result.
        /// </summary>
        private (string Code, string Error) ShowOnUiThread(
            string authorizeUrl,
            string redirectUri,
            string expectedState)
        {
            Dispatcher dispatcher = Dispatcher.UIThread;
            if (dispatcher.CheckAccess())
            {
                return ShowOnUiThreadCore(authorizeUrl, redirectUri, expectedState);
            }

            // RunContinuationsAsynchronously keeps work chained on the task from running inline on
            // the UI thread inside the Closed handler.
            var tcs = new TaskCompletionSource<(string, string)>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            dispatcher.Post(() =>
            {
                try
                {
                    AuthWindow window = CreateWindow(
                        authorizeUrl,
                        redirectUri,
                        expectedState);
                    // Result is read only once Closed fires, after the window has stopped
                    // accepting further Complete calls.
                    window.Closed += (_, _) => tcs.TrySetResult(window.Result);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to open the iManage auth window.", ex);
                    tcs.TrySetResult((null, "Failed to open the sign-in window: " + ex.Message));
                }
            });

            // Blocks this worker thread. If the wait runs out, the window may still be open, but
            // this returns (null, null) and Run throws TimeoutException.
            if (!tcs.Task.Wait(TimeoutDefault + UiDispatchGrace))
            {
                Log.Warn("iManage auth window did not complete within its timeout; treating as cancelled.");
                return (null, null);
            }

            return tcs.Task.Result;
        }

        /// <summary>
        /// Runs when Run is called on the UI thread. Blocking that thread would freeze the window,
        /// so PushFrame runs a nested message loop until Closed clears frame.Continue.
        /// </summary>
        private (string Code, string Error) ShowOnUiThreadCore(
            string authorizeUrl,
            string redirectUri,
            string expectedState)
        {
            AuthWindow window;
            try
            {
                window = CreateWindow(
                    authorizeUrl,
                    redirectUri,
                    expectedState);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to open the iManage auth window.", ex);
                return (null, "Failed to open the sign-in window: " + ex.Message);
            }

            var frame = new DispatcherFrame();
            window.Closed += (_, _) => frame.Continue = false;
            Dispatcher.UIThread.PushFrame(frame);
            return window.Result;
        }

        /// <summary>
        /// Builds and shows the window. If showing it throws, the window is disposed before the
        /// exception is rethrown, and both callers turn that into an error result.
        /// </summary>
        private AuthWindow CreateWindow(
            string authorizeUrl,
            string redirectUri,
            string expectedState)
        {
            var window = new AuthWindow(
                authorizeUrl,
                redirectUri,
                expectedState,
                TimeoutDefault,
                _browserSetup);
            try
            {
                // A visible main window makes the sign-in modal over it; otherwise the window is
                // shown unowned.
                Window? owner = TryGetActiveMainWindow();
                Lornetec.FileManager.Avalonia.WindowSurfacing.ShowInFront(window, () =>
                {
                    if (owner != null)
                    {
                        window.ShowDialog(owner);
                    }
                    else
                    {
                        // No visible owner: show the window unowned, centered on the screen.
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        window.Show();
                    }
                });
            }
            catch
            {
                window.Dispose();
                throw;
            }

            return window;
        }

        /// <summary>
        /// Returns null outside a classic desktop lifetime or when the main window is hidden,
        /// because a hidden owner is not used for the modal.
        /// </summary>
        private static Window? TryGetActiveMainWindow()
        {
            if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            {
                return null;
            }

            Window? main = lifetime.MainWindow;
            return main is { IsVisible: true } ? main : null;
        }

        /// <summary>
        /// Avalonia top-level window hosting a CefGlue-backed <see cref="WebView"/>.
        /// Closing the window cancels the sign-in, a hard timeout closes it regardless of
        /// activity, and the callback URL is intercepted before navigation.
        /// </summary>
        private sealed class AuthWindow : Window, IDisposable
        {
            /// <summary>
            /// Owned by this window: Dispose unhooks its events and posts its disposal to the UI
            /// thread.
            /// </summary>
            private readonly WebView _webView;
            private readonly CancellationTokenSource _timeoutCts;
            private readonly string _expectedState;
            private readonly string _redirectUri;

            // Result fields are written at most once, guarded by _completed.
            private int _completed;
            private string? _code;
            private string? _error;
            /// <summary>
            /// Set by Dispose so a close posted later, for example by the timeout callback, does
            /// nothing on a torn-down window.
            /// </summary>
            private bool _isClosing;
            private bool _disposed;

            public AuthWindow(
                string authorizeUrl,
                string redirectUri,
                string expectedState,
                TimeSpan timeout,
                IDmsDialogBrowserSetup browserSetup)
            {
                _redirectUri = redirectUri;
                _expectedState = expectedState;

                _webView = new WebView();
#pragma warning disable CA2000 // CancellationTokenSource; disposed in AuthWindow.Dispose.
                // Constructors cannot use `using` (fields track across methods); the explicit
                // Dispose() disposes _timeoutCts.
                _timeoutCts = new CancellationTokenSource(timeout);
#pragma warning restore CA2000

                try
                {
                    Title = "iManage Login";
                    Width = 800;
                    Height = 700;
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    ShowInTaskbar = true;
                    Topmost = true;
                    Content = _webView;

                    browserSetup.Apply(_webView, this);

                    _webView.BeforeNavigate += OnBeforeNavigate;
                    _webView.Navigated += OnNavigated;
                    _webView.LoadFailed += OnLoadFailed;

                    // The callback runs when the 3-minute token fires, on whatever thread fires
                    // it; RequestClose posts the close to the UI thread. Closing without Complete
                    // leaves Result as (null, null).
                    _timeoutCts.Token.Register(() =>
                    {
                        Log.Warn($"iManage auth timed out after {timeout}; closing.");
                        RequestClose();
                    });

                    // The address is set last, after the handlers are attached, so the first
                    // navigation is already watched.
                    _webView.Address = authorizeUrl;
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public (string? Code, string? Error) Result => (_code, _error);

            /// <summary>
            /// Order matters: the redirect URI is first checked as a valid callback with matching
            /// state. Only a URL that begins with the redirect URI and fails that check is treated
            /// as a mismatch. In both cases the navigation is cancelled.
            /// </summary>
            private void OnBeforeNavigate(Request request)
            {
                string url = request.Url;
                Log.Debug($"iManage auth: navigating to {url}");

                ImanageLoopbackCallback.CodeResult? captured = ImanageLoopbackCallback.TryCaptureCode(
                    url, _redirectUri, _expectedState);
                if (captured is { } captured1)
                {
                    request.Cancel();
                    Complete(captured1.Code, captured1.Error);
                    return;
                }

                // State-mismatch on a callback URL — abort the modal rather than silently
                // missing the response.
                if (url.StartsWith(_redirectUri, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warn("iManage auth: callback URL with missing or mismatched state — aborting embedded sign-in.");
                    request.Cancel();
                    Complete(null, "OAuth state mismatch — possible CSRF attack.");
                }
            }

            /// <summary>
            /// Only the top-level frame is examined; a non-empty frameName means a sub-frame. A
            /// page URL such as ...?error=access_denied completes with an error even though it was
            /// never a redirect.
            /// </summary>
            private void OnNavigated(string url, string? frameName)
            {
                // Defensive: some consent paths skip a 3xx (response_mode=form_post etc.).
                // Re-inspect the post-commit URL for an OAuth error in the query/fragment.
                if (!string.IsNullOrEmpty(frameName))
                {
                    return;
                }

                if (!TryParseOAuthError(url, out string? message))
                {
                    return;
                }

                Complete(null, message);
            }

            private void OnLoadFailed(string url, int errorCode, string errorText)
            {
                // -3 = aborted (typical after our intentional cancel); silent.
                if (errorCode == -3)
                {
                    return;
                }

                // Non-aborted load failures are only logged. They do not complete or close the
                // window, so the sign-in keeps running until the timeout or a user close.
                Log.Warn($"iManage auth: load failed url={url} errorCode={errorCode}");
            }

            /// <summary>
            /// CompareExchange lets only the first caller set the result, from any thread. For
            /// example, a code captured in OnBeforeNavigate cannot be overwritten by a later error
            /// from OnNavigated.
            /// </summary>
            private void Complete(string? code, string? error)
            {
                if (Interlocked.CompareExchange(ref _completed, 1, 0) != 0)
                {
                    return;
                }

                _code = code;
                _error = error;
                RequestClose();
            }

            private void RequestClose()
            {
                SafeUiInvoke(
                    () =>
                    {
                        if (_isClosing)
                        {
                            return;
                        }

                        Close();
                    },
                    "Closing the iManage auth window failed.");
            }

            /// <summary>
            /// Posts the action to the UI thread and logs, rather than throws, any exception from
            /// posting or running it. This matters because callers include the timeout callback and
            /// Dispose.
            /// </summary>
            private static void SafeUiInvoke(Action action, string warnMessage)
            {
                try
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception ex)
                        {
                            Log.Warn(warnMessage, ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Warn(warnMessage, ex);
                }
            }

            /// <summary>
            /// Dispose does not touch _code or _error, so the Result read by the Closed handlers
            /// stays intact.
            /// </summary>
            protected override void OnClosed(EventArgs e)
            {
                Dispose();
                base.OnClosed(e);
            }

            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _isClosing = true;

                // Detach handlers BEFORE disposing the CancellationTokenSource and posting the
                // deferred WebView.Dispose. Prevents a pending Post from racing into RequestClose
                // on a torn-down window or a late LoadFailed lambda touching a disposed _webView.
                _webView.BeforeNavigate -= OnBeforeNavigate;
                _webView.Navigated -= OnNavigated;
                _webView.LoadFailed -= OnLoadFailed;

                _timeoutCts.Dispose();

                // Defer the native teardown: disposing the WebView reentrantly while Avalonia's
                // window-close pipeline is mid-flight triggers an access violation.
                SafeUiInvoke(() => _webView.Dispose(), "Disposing the iManage auth WebView failed.");

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Detect an OAuth error in a navigated URL's query or fragment. Catches the case
        /// where the IdP rejects the request on its own consent page and returns
        /// <c>200 OK</c> with <c>?error=...&amp;error_description=...</c>,
        /// which never crosses the <c>BeforeNavigate</c> redirect path.
        /// </summary>
        private static bool TryParseOAuthError(string url, [NotNullWhen(true)] out string? message)
        {
            // The message is set to empty first because the out parameter must be assigned on
            // every path; callers use it only when this returns true.
            message = "";
            try
            {
                var uri = new Uri(url);
                NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
                NameValueCollection fragment = HttpUtility.ParseQueryString(
                    uri.Fragment.TrimStart('#'));
                // The query is checked before the fragment, and the description is looked up
                // independently. For example, ?error=access_denied&error_description=User+declined
                // yields "OAuth error: access_denied - User declined", and a missing description
                // leaves the text after the dash empty.
                string? error = query["error"] ?? fragment["error"];
                if (string.IsNullOrEmpty(error))
                {
                    return false;
                }

                string description = query["error_description"] ?? fragment["error_description"] ?? "";
                message = $"OAuth error: {error} - {description}";
                Log.Warn($"iManage auth: error in page URL: {message}");
                return true;
            }
            catch
            {
                // A URL that Uri cannot parse, such as a relative one, makes the constructor throw
                // and counts as no error.
                return false;
            }
        }
    }
#pragma warning restore CA2000
}
