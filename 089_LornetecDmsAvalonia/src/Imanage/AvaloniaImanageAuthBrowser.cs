using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Lornetec.Dms.Avalonia.Dialogs;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.Tools;
using Lornetec.FileManager.Avalonia;
using log4net;
using WebViewControl;

namespace Lornetec.Dms.Avalonia.Imanage;

/// <summary>
/// Runs the iManage OAuth authorize step in an embedded CefGlue window.
/// </summary>
internal sealed class AvaloniaImanageAuthBrowser : IImanageAuthBrowser
{
    static readonly ILog Log = LogManager.GetLogger(typeof(AvaloniaImanageAuthBrowser));

    /// <summary>
    /// Window lifetime. The off-UI-thread wait adds WaitGrace on top (3 min + 30 s = 3.5 min), so
    /// the window's own timeout close normally arrives before that wait gives up.
    /// </summary>
    static readonly TimeSpan Timeout = TimeSpan.FromMinutes(3);
    static readonly TimeSpan WaitGrace = TimeSpan.FromSeconds(30);

    readonly IDmsDialogBrowserSetup _browserSetup;

    public AvaloniaImanageAuthBrowser(IDmsDialogBrowserSetup browserSetup)
    {
        _browserSetup = browserSetup;
    }

    public (string code, string codeVerifier, string redirectUri) Run(
        string endpointUrl,
        string clientId)
    {
        // The state and verifier are new on every run. The state is checked on the redirect, and
        // the verifier goes back to the caller for the token exchange.
        ImanagePkceParameters pkceParams = ImanagePkceParameters.Generate();
        int port = ImanageLoopbackCallback.PickFreePort();
        // The redirect URI is returned alongside the code so the token exchange can send the same
        // value.
        string redirectUri = ImanageLoopbackCallback.BuildRedirectUri(port);
        string authorizeUrl = pkceParams.BuildAuthorizeUrl(endpointUrl, clientId, redirectUri);

        Log.Info($"iManage auth: opening CefGlue browser (endpoint={endpointUrl}, client_id={clientId})");

        (string code, string error) = ShowAndAwait(authorizeUrl, redirectUri, pkceParams.State);

        // An error wins over a code. No code and no error means the user closed the window or it
        // timed out.
        if (!string.IsNullOrEmpty(error))
        {
            throw new InvalidOperationException(error);
        }

        if (string.IsNullOrEmpty(code))
        {
            throw new TimeoutException("Authorization was cancelled or timed out.");
        }

        return (code, pkceParams.CodeVerifier, redirectUri);
    }

    /// <summary>
    /// Shows the auth window and synchronously returns its result. On the Avalonia UI thread it
    /// pumps a nested dispatcher frame; otherwise it marshals the window onto the UI thread and
    /// blocks on a completion task. The caller needs the code synchronously to complete the
    /// token exchange.
    /// </summary>
    (string Code, string Error) ShowAndAwait(string authorizeUrl, string redirectUri, string state)
    {
        Dispatcher dispatcher = Dispatcher.UIThread;
        if (dispatcher.CheckAccess())
        {
            return ShowPumpingCallingThread(authorizeUrl, redirectUri, state);
        }

        // Off the UI thread: create and show the window on the UI thread, then block until it
        // completes.
        var completion = new TaskCompletionSource<(string Code, string Error)>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        // The window must be created on the UI thread. The caller's thread only waits on the
        // completion source, which is set once from Closed or from the failure path.
        dispatcher.Post(() =>
        {
            try
            {
                AuthWindow window = CreateAndShow(authorizeUrl, redirectUri, state);
                // Complete stores code and error before it asks for the close, so Result is final
                // by the time Closed fires. A window closed by the user yields (null, null).
                window.Closed += (_, _) => completion.TrySetResult(window.Result);
            }
            catch (Exception exception)
            {
                Log.Error("Failed to open the iManage auth window.", exception);
                completion.TrySetResult((null, "Failed to open the sign-in window: " + exception.Message));
            }
        });

        // If this wait expires, the result is (null, null), which Run reports as cancelled or
        // timed out.
        if (completion.Task.Wait(Timeout + WaitGrace))
        {
            return completion.Task.Result;
        }

        Log.Warn("iManage auth window did not complete within its timeout; treating as cancelled.");
        return (null, null);
    }

    /// <summary>
    /// Synchronous path for the Avalonia UI thread: pushes a nested dispatcher frame so the
    /// embedded CefGlue window keeps responding, and returns only after the window has closed.
    /// Any creation or show exception is contained.
    /// </summary>
    (string Code, string Error) ShowPumpingCallingThread(string authorizeUrl, string redirectUri, string state)
    {
        AuthWindow window;
        try
        {
            window = CreateAndShow(authorizeUrl, redirectUri, state);
        }
        catch (Exception exception)
        {
            Log.Error("Failed to open the iManage auth window.", exception);
            return (null, "Failed to open the sign-in window: " + exception.Message);
        }

        // Without the nested frame, blocking the UI thread would freeze the browser, and Closed
        // could never fire. PushFrame returns only after Closed clears Continue.
        var frame = new DispatcherFrame();
        window.Closed += (_, _) => frame.Continue = false;

        Dispatcher.UIThread.PushFrame(frame);
        return window.Result;
    }

    /// <summary>
    /// Builds the window and makes it visible — must be called on the UI thread. When the main
    /// window is visible the auth window is shown as a dialog owned by it; otherwise it is shown
    /// as a centered top-level window. On a creation or show failure the window is disposed and
    /// the exception rethrown.
    /// </summary>
    AuthWindow CreateAndShow(string authorizeUrl, string redirectUri, string state)
    {
        var window = new AuthWindow(authorizeUrl, redirectUri, state, Timeout, _browserSetup);
        try
        {
            Window? owner = ResolveOwner();

            WindowSurfacing.ShowInFront(window, () =>
            {
                // The owner is resolved once, before showing. Null covers non-desktop lifetimes
                // and a missing or hidden main window.
                if (owner != null)
                {
                    // Keep the auth pop-up in front of the main window for its whole life.
                    window.ShowDialog(owner);
                }
                else
                {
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

    /// <summary>The visible classic-desktop main window, or null when no window is available.</summary>
    static Window? ResolveOwner()
    {
        if (Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime
            {
                MainWindow: { IsVisible: true } mainWindow
            })
        {
            return null;
        }

        return mainWindow;
    }

    static bool TryCaptureOAuthError(string url, out string error)
    {
        error = "";

        try
        {
            var uri = new Uri(url);
            NameValueCollection queryParameters = HttpUtility.ParseQueryString(uri.Query);
            // The fragment keeps its leading '#'. Without the trim, the first key would parse as
            // "#error".
            NameValueCollection fragmentParameters = HttpUtility.ParseQueryString(uri.Fragment.TrimStart('#'));

            // The query wins over the fragment. With no description the message ends in "- ", for
            // example "OAuth error: access_denied - ".
            string errorCode = queryParameters["error"] ?? fragmentParameters["error"];
            if (string.IsNullOrEmpty(errorCode))
            {
                return false;
            }

            string description = queryParameters["error_description"]
                ?? fragmentParameters["error_description"]
                ?? "";

            error = "OAuth error: " + errorCode + " - " + description;
            Log.Warn("iManage auth: error in page URL: " + error);
            return true;
        }
        catch
        {
            // An unparseable URL counts as "no error" rather than failing the sign-in.
            return false;
        }
    }

    /// <summary>
    /// One-shot embedded OAuth window. Owns its WebView (disposed on window close) and must be
    /// created, navigated and disposed on the Avalonia UI thread. Captures the OAuth code via the
    /// redirect to the loopback URI and aborts navigation before the loopback endpoint is
    /// requested.
    /// </summary>
    sealed class AuthWindow : Window, IDisposable
    {
        readonly WebView _webView;
        readonly CancellationTokenSource _timeout;
        readonly string _redirectUri;
        readonly string _expectedState;

        /// <summary>
        /// 0 means no outcome yet, 1 means an outcome is recorded. It is an int so Interlocked can
        /// switch it.
        /// </summary>
        int _completed;
        string? _code;
        string? _error;
        bool _closed;
        bool _disposed;

        public AuthWindow(string authorizeUrl, string redirectUri, string state, TimeSpan timeout,
            IDmsDialogBrowserSetup browserSetup)
        {
            _redirectUri = redirectUri;
            _expectedState = state;

            _webView = new WebView
            {
                DisableBuiltinContextMenus = true
            };

            // The countdown starts at construction, not when the window is shown. The callback may
            // run off the UI thread, so it closes through RequestClose.
            _timeout = new CancellationTokenSource(timeout);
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

                _timeout.Token.Register(() =>
                {
                    Log.Warn($"iManage auth timed out after {timeout}; closing.");
                    RequestClose();
                });

                // The address is set last so every handler is attached before the first navigation
                // starts.
                _webView.Address = authorizeUrl;
            }
            catch
            {
                // This releases the token source and schedules WebView disposal. The exception
                // still reaches CreateAndShow.
                Dispose();
                throw;
            }
        }

        public (string? Code, string? Error) Result => (_code, _error);

        void OnBeforeNavigate(Request request)
        {
            string url = request.Url;

            Log.Debug("iManage auth: navigating to " + ImanageDialogUrl.PathOnly(url));

            ImanageLoopbackCallback.CodeResult? result =
                ImanageLoopbackCallback.TryCaptureCode(url, _redirectUri, _expectedState);

            if (result != null)
            {
                // Cancelled before the request goes out, so the loopback address is never
                // contacted. The code comes from the URL alone.
                request.Cancel();
                Complete(result.Value.Code, result.Value.Error);
                return;
            }

            // A URL under the redirect prefix that TryCaptureCode rejected (state missing or
            // different) ends sign-in with an error instead of loading. The prefix match ignores
            // case.
            if (url.StartsWith(_redirectUri, StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn("iManage auth: callback URL with missing or mismatched state — aborting embedded sign-in.");
                request.Cancel();
                Complete(null, "OAuth state mismatch — possible CSRF attack.");
            }
        }

        void OnNavigated(string url, string frameName)
        {
            // Only top-level navigations are checked; sub-frame navigations are ignored.
            if (!string.IsNullOrEmpty(frameName))
            {
                return;
            }

            if (TryCaptureOAuthError(url, out string error))
            {
                Complete(null, error);
            }
        }

        void OnLoadFailed(string url, int errorCode, string frameName)
        {
            // -3 = ABORTED: expected when the redirect/loopback navigation is cancelled.
            if (errorCode == (int)Xilium.CefGlue.CefErrorCode.Aborted)
            {
                return;
            }

            Log.Warn($"iManage auth: load failed url={ImanageDialogUrl.PathOnly(url)} errorCode={errorCode}");
        }

        /// <summary>
        /// Records the outcome once and closes the window. Safe from any thread.
        /// </summary>
        void Complete(string? code, string? error)
        {
            // The first outcome wins. A later timeout, page error or close cannot overwrite a
            // captured code.
            if (Interlocked.CompareExchange(ref _completed, 1, 0) != 0)
            {
                return; // single-shot: first outcome wins
            }

            _code = code;
            _error = error;
            RequestClose();
        }

        /// <summary>Closes the window (posted to the UI thread, tolerant of an already-gone dispatcher).</summary>
        void RequestClose()
        {
            PostToUiThread(() =>
            {
                // Dispose sets _closed during OnClosed. A timeout or second completion that
                // arrives after the window closed then does nothing.
                if (_closed)
                {
                    return;
                }

                Close();
            }, "Closing the iManage auth window failed.");
        }

        /// <summary>
        /// Marshals work onto the UI thread, swallowing the failures of a window torn down while
        /// marshalling is still in flight.
        /// </summary>
        static void PostToUiThread(Action action, string failureMessage)
        {
            try
            {
                Dispatcher.UIThread.Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception exception)
                    {
                        Log.Warn(failureMessage, exception);
                    }
                });
            }
            catch (Exception exception)
            {
                Log.Warn(failureMessage, exception);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Runs before base.OnClosed raises Closed. Dispose leaves _code and _error untouched,
            // so waiters still read the outcome.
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
            _closed = true;

            // Detaching the handlers stops navigation events that arrive after close from reaching
            // Complete.
            _webView.BeforeNavigate -= OnBeforeNavigate;
            _webView.Navigated -= OnNavigated;
            _webView.LoadFailed -= OnLoadFailed;

            // Disposing the source also stops its timer, so the timeout cannot fire after the
            // window is gone.
            _timeout.Dispose();

            // Destroying the browser is heavy: return to the dispatcher instead of tearing it
            // down from inside the navigation/close event being handled.
            PostToUiThread(() => _webView.Dispose(), "Disposing the iManage auth WebView failed.");

            GC.SuppressFinalize(this);
        }
    }
}
