/*
 * Runs an interactive OAuth authorization-code sign-in with PKCE inside an embedded CefSharp
 * browser window and returns the captured code, the PKCE verifier and the redirect URI. Run
 * prepares the PKCE values and a loopback redirect URI, then picks a thread that can host a modal
 * WinForms dialog and calls ShowAuthBrowser there, blocking until the window closes. Inside the
 * window, AuthRequestHandler intercepts navigation to the redirect URI, while an address watcher
 * and a three-minute timeout can also close it. Results flow back through locals passed by ref,
 * and Run turns them into a return value or an exception.
 */
using System;
using System.Threading;

using Lornetec.Dms.CefDialogs;
using CefSharp;
using CefSharp.Handler;
using CefSharp.WinForms;
using log4net;
using LoopbackBase = Lornetec.Dms.Imanage.Auth;

namespace Lornetec.Dms.Imanage.Auth
{
    public sealed class ImanageAuthBrowser : IImanageAuthBrowser
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ImanageAuthBrowser));

        /// <summary>
        /// Upper bound on how long the login window stays open; when it elapses, the cancellation
        /// callback in ShowAuthBrowser closes the form, and Run reports a TimeoutException because
        /// no code was captured.
        /// </summary>
        private static readonly TimeSpan AuthTimeout = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Blocks the caller until sign-in finishes. A non-empty error becomes
        /// InvalidOperationException, and a missing code with no error (the user closed the window
        /// or the timeout fired) becomes TimeoutException. The verifier returned comes from the
        /// same pkce instance that built the authorize URL, so the two belong together.
        /// </summary>
        public (string code, string codeVerifier, string redirectUri) Run(string endpointUrl, string clientId)
        {
            // Checked first so that no PKCE values or port are prepared when the embedded browser
            // cannot be created.
            if (!Cef.IsInitialized.GetValueOrDefault())
            {
                _log.Error("iManage auth: CefSharp is not initialized. Cannot open login browser.");
                throw new InvalidOperationException(
                    "CefSharp is not initialized. Ensure the host application calls Cef.Initialize() before iManage login.");
            }

            // Reuse the loopback PKCE, port, and code-capture logic.
            var pkce = LoopbackBase.ImanagePkceParameters.Generate();
            // The port is only chosen here; in this class the redirect URI built from it serves as
            // a navigation target to intercept, and no listener is started.
            var port = LoopbackBase.ImanageLoopbackCallback.PickFreePort();
            var redirectUri = LoopbackBase.ImanageLoopbackCallback.BuildRedirectUri(port);
            var authorizeUrl = pkce.BuildAuthorizeUrl(endpointUrl, clientId, redirectUri);
            // Kept so AuthRequestHandler can reject callbacks whose state differs from the one
            // generated with these PKCE parameters.
            var expectedState = pkce.State;

            _log.Info($"iManage auth: opening CEF browser (endpoint={endpointUrl}, client_id={clientId})");

            // Filled through ref by ShowAuthBrowser on whichever thread shows the dialog; each
            // branch below finishes that work (Invoke is synchronous, Join waits) before the
            // checks after it read these values.
            string capturedCode = null;
            string capturedError = null;

            // Use the WPF Dispatcher if available, otherwise use an STA thread.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // A WPF dispatcher owned by another thread: Invoke runs the dialog on the UI thread,
            // and this thread waits until the window closes.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                // Marshal to the UI thread and block until the auth browser closes.
                _log.Info("iManage auth: marshalling to UI thread via Dispatcher.");
                dispatcher.Invoke(() =>
                {
                    ShowAuthBrowser(authorizeUrl, redirectUri, expectedState, ref capturedCode, ref capturedError);
                });
            }
            else if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA
                     && System.Windows.Threading.Dispatcher.FromThread(Thread.CurrentThread) != null)
            {
                // Already on an STA thread with a dispatcher.
                _log.Info("iManage auth: already on STA/UI thread, showing dialog directly.");
                // The current thread is STA and has its own dispatcher, so ShowDialog can run its
                // modal loop here without marshalling.
                ShowAuthBrowser(authorizeUrl, redirectUri, expectedState, ref capturedCode, ref capturedError);
            }
            else
            {
                _log.Info("iManage auth: no WPF dispatcher available, using STA thread.");
                // Fallback for threads with no usable dispatcher: a dedicated STA thread hosts the
                // WinForms dialog. Exceptions are caught inside the thread because one left
                // unhandled there would not propagate to this caller through Join.
                var thread = new Thread(() =>
                {
                    try
                    {
                        ShowAuthBrowser(authorizeUrl, redirectUri, expectedState, ref capturedCode, ref capturedError);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("iManage auth: browser thread failed.", ex);
                        capturedError = "Auth browser failed: " + ex.Message;
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                // Background, so a dialog still open at process exit does not keep the process
                // alive; Join still blocks the caller until the thread ends.
                thread.IsBackground = true;
                thread.Start();
                thread.Join();
            }

            // Error is checked before code, so a run that produced both reports the error.
            if (!string.IsNullOrEmpty(capturedError))
            {
                throw new InvalidOperationException(capturedError);
            }

            if (string.IsNullOrEmpty(capturedCode))
            {
                throw new TimeoutException("Authorization was cancelled or timed out.");
            }

            return (capturedCode, pkce.CodeVerifier, redirectUri);
        }

        /// <summary>
        /// Builds and shows the modal login window and returns only after it closes. The handler
        /// delivering a result, an OAuth error in the address, the timeout or the user can close
        /// it. The event lambdas write the locals code and error because ref parameters cannot be
        /// captured by lambdas; the values are copied out after ShowDialog returns.
        /// </summary>
        private static void ShowAuthBrowser(string authorizeUrl, string redirectUri, string expectedState, ref string capturedCode, ref string capturedError)
        {
            string code = null;
            string error = null;
            const string windowTitle = "iManage Login";

            // The countdown starts at creation, so the three minutes include browser creation and
            // page load.
            var cts = new CancellationTokenSource(AuthTimeout);

            // Declared before the try block so the catch block can reference it for cleanup.
            System.Windows.Forms.Form authForm = null;

            // TopMost = true keeps the browser above other application windows.
            authForm = new System.Windows.Forms.Form
            {
                Text = windowTitle,
                Width = 800,
                Height = 700,
                StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen,
                ShowInTaskbar = true,
                TopMost = true
            };

            ChromiumWebBrowser browser;
            try
            {
                // If the control cannot be created, the message goes to capturedError and the
                // never-shown form is disposed before returning.
                browser = new ChromiumWebBrowser(authorizeUrl)
                {
                    Dock = System.Windows.Forms.DockStyle.Fill
                };
            }
            catch (Exception ex)
            {
                _log.Error("iManage auth: failed to create ChromiumWebBrowser.", ex);
                capturedError = "Failed to create browser: " + ex.Message;
                authForm.Dispose();
                return;
            }

            // Runs when the handler has a result for the redirect URI. BeginInvoke posts the close
            // to the form's own thread regardless of which thread the handler runs on; with no
            // window handle yet, nothing is posted.
            browser.RequestHandler = new AuthRequestHandler(redirectUri, expectedState, (c, e) =>
            {
                code = c;
                error = e;
                if (authForm.IsHandleCreated)
                {
                    authForm.BeginInvoke(new Action(() => authForm.Close()));
                }
            });

            // Popups are kept above the login window instead of opening unparented.
            var noOpPopupHandler = new TopMostPopupLifeSpanHandler();
            // Assigned before the form is shown so popups opened during sign-in go through this
            // handler; FormClosed demotes them later.
            browser.LifeSpanHandler = noOpPopupHandler;

            // Load errors are only logged and never close the window, so a failed page is left for
            // the user to close or for the timeout.
            browser.LoadError += (s, args) =>
            {
                // Ignore ERR_ABORTED (-3) because it's often just redirect/popup cancellation.
                if (args.ErrorCode == CefErrorCode.Aborted)
                {
                    return;
                }
                _log.Warn($"iManage auth: load error {args.ErrorCode} on {args.FailedUrl}: {args.ErrorText}");
            };

            browser.AddressChanged += (s, args) =>
            {
                _log.Debug($"iManage auth: address changed to {args.Address}");
                // Detect OAuth errors in the URL query or fragment (e.g. error=access_denied).
                if (TryParseOAuthError(args.Address, out var fragmentError))
                {
                    error = fragmentError;
                    if (authForm.IsHandleCreated)
                    {
                        authForm.BeginInvoke(new Action(() => authForm.Close()));
                    }
                }
            };

            authForm.Controls.Add(browser);

            // Window close cancels the timeout and releases the browser.
            authForm.FormClosed += (s, e) =>
            {
                // Ends the timeout whichever path closed the window; Cancel also runs the
                // registration below, whose try/catch tolerates a form that is already closing.
                cts.Cancel();
                // The browser is about to be disposed — demote any popups it spawned.
                noOpPopupHandler.DemoteOpenPopups();
                try
                {
                    // Disposed here because the browser lives only as long as this form; failures
                    // are ignored so cleanup cannot stop ShowDialog from returning.
                    browser.Dispose();
                }
                catch
                {
                    // Best-effort cleanup — Cef objects may have already been released.
                }
            };

            // Fires when the timeout elapses or on the Cancel above, possibly on a thread-pool
            // timer thread, so the close is posted with BeginInvoke.
            cts.Token.Register(() =>
            {
                try
                {
                    if (authForm.IsHandleCreated)
                    {
                        authForm.BeginInvoke(new Action(() => authForm.Close()));
                    }
                }
                catch
                {
                    // Swallow — the window may already be disposed.
                }
            });

            // Blocks this thread in a modal message loop until the form closes; only then are code
            // and error final.
            authForm.ShowDialog();

            // If no path set the locals, both stay null and Run reports a timeout.
            capturedCode = code;
            capturedError = error;
        }

        private static bool TryParseOAuthError(string url, out string error)
        {
            error = "";
            try
            {
                var uri = new Uri(url);
                var q = System.Web.HttpUtility.ParseQueryString(uri.Query);
                var f = System.Web.HttpUtility.ParseQueryString(uri.Fragment.TrimStart('#'));
                var errCode = q["error"] ?? f["error"];
                if (string.IsNullOrEmpty(errCode))
                {
                    return false;
                }
                var errDesc = q["error_description"] ?? f["error_description"] ?? "";
                error = "OAuth error: " + errCode + " - " + errDesc;
                _log.Warn("iManage auth: error in page URL: " + error);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Watches every navigation and turns a callback to the redirect URI into one call to the
        /// onResult delegate. _resultDelivered is 0 until a result goes out and 1 after;
        /// Interlocked makes that switch atomic across threads.
        /// </summary>
        private sealed class AuthRequestHandler : RequestHandler
        {
            private readonly string _redirectUri;
            private readonly string _expectedState;
            private readonly Action<string, string> _onResult;
            private int _resultDelivered;

            public AuthRequestHandler(string redirectUri, string expectedState, Action<string, string> onResult)
            {
                _redirectUri = redirectUri;
                _expectedState = expectedState;
                _onResult = onResult;
            }

            /// <summary>
            /// Returning true cancels the navigation in CEF, so the callback page is never loaded;
            /// returning false lets ordinary login pages load.
            /// </summary>
            protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
            {
                var url = request.Url;
                _log.Debug($"iManage auth: navigating to {url}");

                // Shared capture: TryCaptureCode owns both the state check and the code/error
                // disposition.
                var captured = LoopbackBase.ImanageLoopbackCallback.TryCaptureCode(url, _redirectUri, _expectedState);
                if (captured is { } result)
                {
                    // Deliver at most once — a second bounce would mutate the first result.
                    if (Interlocked.CompareExchange(ref _resultDelivered, 1, 0) == 0)
                    {
                        _onResult(result.Code, result.Error);
                    }
                    return true;
                }

                // A callback URL that failed verification (absent/mismatched state) aborts
                // sign-in rather than falling through to a hang.
                if (url.StartsWith(_redirectUri, StringComparison.OrdinalIgnoreCase))
                {
                    // Reached when the URL starts with the redirect URI, compared without regard
                    // to case, but TryCaptureCode returned nothing for it.
                    _log.Warn("iManage auth: callback URL with missing or mismatched state — aborting embedded sign-in.");
                    if (Interlocked.CompareExchange(ref _resultDelivered, 1, 0) == 0)
                    {
                        _onResult(null, "OAuth state mismatch — possible CSRF attack.");
                    }
                    return true;
                }

                return false;
            }
        }
    }
}
