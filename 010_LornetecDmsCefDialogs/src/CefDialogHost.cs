/*
 * Shows a web page in a modal WinForms dialog that hosts a Chromium browser, and collects the JSON
 * messages the page posts back. ShowDialog picks a thread that has a dispatcher, or starts a
 * dedicated STA thread, and Show then builds the form and browser and blocks in the form's modal
 * loop. For URL content, an injected script relays window messages from the trusted origin through
 * CefSharp.PostMessage. The browser's message handler checks the sending frame's origin and passes
 * each envelope to CefDialogMessagePolicy, which decides whether the message is kept and whether
 * it ends the dialog. A shared closeRequested flag lets a terminal message, the timeout and the
 * user's own close race without double handling.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using CefSharp;
using CefSharp.WinForms;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.CefDialogs
{
    /// <summary>The result-message handshake for an embedded dialog.</summary>
    public sealed class CefDialogMessagePolicy
    {
        /// <summary>
        /// Message types whose payload is kept; null means every non-empty type is kept. All three
        /// sets compare ordinally, so type matching is case-sensitive.
        /// </summary>
        private readonly HashSet<string> _acceptedTypes;
        /// <summary>
        /// Types that end the dialog; a type may be terminal without being kept.
        /// </summary>
        private readonly HashSet<string> _terminalTypes;
        /// <summary>
        /// Types that end the dialog at once and contribute no message.
        /// </summary>
        private readonly HashSet<string> _cancellationTypes;

        public CefDialogMessagePolicy(Uri trustedOrigin, IEnumerable<string> acceptedTypes, IEnumerable<string> terminalTypes, IEnumerable<string> cancellationTypes = null)
        {
            // Reduces the URL to scheme, host and port, so a path or query in the argument never
            // takes part in origin checks.
            TrustedOrigin = CefOrigin.Of(trustedOrigin);
            // A null list is preserved as null rather than becoming an empty set, because
            // TryAccept reads null as "accept any type".
            _acceptedTypes = acceptedTypes == null ? null : new HashSet<string>(acceptedTypes, StringComparer.Ordinal);
            _terminalTypes = new HashSet<string>(terminalTypes, StringComparer.Ordinal);
            _cancellationTypes = new HashSet<string>(cancellationTypes ?? Array.Empty<string>(), StringComparer.Ordinal);
        }

        /// <summary>The only origin messages are accepted from.</summary>
        public Uri TrustedOrigin { get; }

        /// <summary>Apply the handshake to one bridge envelope.</summary>
        public bool TryAccept(JObject envelope, out JObject message, out bool terminal)
        {
            message = null;
            terminal = false;
            // The envelope's origin string must parse as an absolute URI with the same scheme,
            // host and port; a missing or unparsable origin is rejected.
            if (!CefOrigin.SameOrigin((string)envelope["origin"], TrustedOrigin))
            {
                return false;
            }

            var body = envelope["data"] as JObject;
            // Prefers the type inside the posted data and falls back to the envelope's own type.
            // For example, {data:{type:"done"}} yields "done".
            var type = (string)(body?["type"] ?? envelope["type"]);
            if (string.IsNullOrEmpty(type))
            {
                return false;
            }
            // Cancellation is checked before the accepted and terminal sets, so a type listed both
            // as cancellation and as accepted still yields no message.
            if (_cancellationTypes.Contains(type))
            {
                terminal = true;
                return true;
            }

            // Example: with accepted {"progress"} and terminal {"done"}, "progress" is kept and
            // non-terminal, "done" is terminal with message null, and "other" is rejected.
            var accepted = _acceptedTypes == null || _acceptedTypes.Contains(type);
            var terminalAccepted = _terminalTypes.Contains(type);
            if (!accepted && !terminalAccepted)
            {
                return false;
            }

            terminal = terminalAccepted;
            if (accepted)
            {
                // The data object is returned when present; a posted string or array body falls
                // back to the whole envelope.
                message = body ?? envelope;
            }
            return true;
        }
    }

    /// <summary>Validated URL origins for embedded CEF dialogs.</summary>
    internal static class CefOrigin
    {
        public static Uri Of(Uri url)
        {
            return new Uri(url.GetLeftPart(UriPartial.Authority));
        }

        public static bool SameOrigin(string url, Uri reference)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && SameOrigin(uri, reference);
        }

        public static bool SameOrigin(Uri uri, Uri reference)
        {
            return string.Equals(uri.Scheme, reference.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(uri.Host, reference.Host, StringComparison.OrdinalIgnoreCase)
                && uri.Port == reference.Port;
        }
    }

    /// <summary>Shows an embedded Chromium dialog and collects the messages its page posts.</summary>
    public static class CefDialogHost
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Default backstop so a stuck dialog never holds the API request forever.</summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(5);

        /// <summary>The query string (and any fragment) of a logged URL. Scheme, host and path
        /// survive so the logged URL still identifies the page.</summary>
        private static readonly Regex UrlQueryPattern = new Regex(
            @"(?<=https?://[^\s""'\\]*)\?[^\s""'\\]*",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>JSON web tokens anywhere in a logged message.</summary>
        private static readonly Regex JwtPattern = new Regex(
            @"eyJ[A-Za-z0-9_-]+\.[A-Za-z0-9_-]+\.[A-Za-z0-9_-]+",
            RegexOptions.Compiled);

        /// <summary>
        /// Redacts query strings and tokens and truncates a CEF message for logging.
        /// </summary>
        internal static string ForLog(string value)
        {
            const int limit = 500;
            // Query strings are redacted first, then tokens, so a token sitting outside any URL is
            // still caught. A null value logs as an empty string.
            var safe = JwtPattern.Replace(UrlQueryPattern.Replace(value ?? "", "?<redacted>"), "<redacted>");
            // The result is at most 501 characters: 500 kept characters plus the ellipsis.
            return safe.Length <= limit ? safe : safe.Substring(0, limit) + "…";
        }

        /// <summary>
        /// Shows a dialog and returns the messages it posted. Runs on the application's dispatcher,
        /// on the calling STA dispatcher thread, or else on a dedicated STA thread.
        /// Blocks until the content reports terminal, the timeout elapses, or the user closes the dialog.
        /// </summary>
        public static IReadOnlyList<JObject> ShowDialog(CefDialogContent content, string formTitle, CefDialogMessagePolicy messagePolicy, TimeSpan? timeout = null)
        {
            // Written by whichever path below runs Show; it stays null if Show throws on the
            // dedicated thread.
            List<JObject> messages = null;
            void Run()
            {
                try
                {
                    // Run catches and logs exceptions so a failure on the dedicated thread ends
                    // the thread quietly and the caller receives an empty list.
                    messages = Show(content, formTitle, messagePolicy, timeout);
                }
                catch (Exception e)
                {
                    Logger.Error("CEF dialog browser thread failed.", e);
                }
            }

            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // When a WPF application exists and the caller is on another thread, Show runs
            // synchronously on the application's dispatcher thread.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => messages = Show(content, formTitle, messagePolicy, timeout));
            }
            else if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA && Dispatcher.FromThread(Thread.CurrentThread) != null)
            {
                // The caller already owns an STA dispatcher thread, which includes the
                // application's own UI thread, so Show runs inline and its modal loop keeps that
                // thread pumping.
                messages = Show(content, formTitle, messagePolicy, timeout);
            }
            else
            {
                // Neither case applies, for example on a thread-pool thread. A fresh STA thread is
                // started and joined, so this call still blocks until the dialog ends. Being a
                // background thread, it does not keep the process alive.
                var thread = new Thread(Run);
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                thread.Join();
            }

            return messages ?? new List<JObject>();
        }

        /// <summary>
        /// Whether the dialog should install its message-forwarding bridge: URL content gets it,
        /// HTML content does not.
        /// </summary>
        internal static bool ShouldInjectBridge(CefDialogContent content)
        {
            // Every content type other than CefDialogHtml receives the bridge.
            return !(content is CefDialogHtml);
        }

        /// <summary>
        /// JavaScript injected into provider documents. It forwards every postMessage from the
        /// trusted origin to .NET through CefSharp.PostMessage as a tagged envelope.
        /// </summary>
        internal static string BuildBridgeInjectionScript(Uri trustedOrigin)
        {
            // JSON-escaped to form a valid JavaScript string literal.
            var trustedJs = JsonConvert.SerializeObject(trustedOrigin.GetLeftPart(UriPartial.Authority));
            // The window flag keeps the listener from being added twice when the script runs again
            // in the same document. Messages whose origin differs from TRUSTED_ORIGIN by strict
            // string equality are dropped in the page. A payload that is not valid JSON is sent as
            // postmessage_raw and truncated to 2000 characters.
            return
                "(function () {\r\n" +
                "  if (window.__lornetecBridgeInstalled) return;\r\n" +
                "  window.__lornetecBridgeInstalled = true;\r\n" +
                "  var TRUSTED_ORIGIN = " + trustedJs + ";\r\n" +
                "\r\n" +
                "  function forward(data, origin) {\r\n" +
                "    try {\r\n" +
                "      var msg = (typeof data === 'string') ? JSON.parse(data) : data;\r\n" +
                "      console.log('[HOST] postMessage type=' + (msg && msg.type) +\r\n" +
                "                  ' keys=' + (msg ? Object.keys(msg).join(',') : ''));\r\n" +
                "      CefSharp.PostMessage(JSON.stringify({\r\n" +
                "        _type: 'postmessage',\r\n" +
                "        type: msg && msg.type,\r\n" +
                "        origin: origin || location.origin,\r\n" +
                "        data: msg\r\n" +
                "      }));\r\n" +
                "    } catch (e) {\r\n" +
                "      CefSharp.PostMessage(JSON.stringify({\r\n" +
                "        _type: 'postmessage_raw',\r\n" +
                "        data: String(data).substring(0, 2000),\r\n" +
                "        origin: origin || location.origin\r\n" +
                "      }));\r\n" +
                "    }\r\n" +
                "  }\r\n" +
                "\r\n" +
                "  window.addEventListener('message', function (e) {\r\n" +
                "    if (e.origin !== TRUSTED_ORIGIN) return;\r\n" +
                "    forward(e.data, e.origin);\r\n" +
                "  });\r\n" +
                "\r\n" +
                "  console.log('[HOST] lornetec bridge installed on ' + location.href + ' trusted=' + TRUSTED_ORIGIN);\r\n" +
                "})();";
        }

        private static List<JObject> Show(CefDialogContent content, string formTitle, CefDialogMessagePolicy messagePolicy, TimeSpan? timeout)
        {
            // The token fires after the timeout, five minutes by default. It is also cancelled
            // when the form closes, which is how the timeout callback learns the dialog is already
            // gone.
            using var cts = new CancellationTokenSource(timeout ?? DefaultTimeout);
            var messages = new List<JObject>();
            // The lambdas capture this local, so the ref passed to CloseForm updates the same
            // shared variable that FormClosed and the timeout callback read.
            var closeRequested = 0; // set to 1 once the dialog's close has been triggered
            Form form = null;
            ChromiumWebBrowser browser;

            try
            {
                form = new Form
                {
                    Text = formTitle,
                    Width = 1100,
                    Height = 800,
                    StartPosition = FormStartPosition.CenterScreen,
                    ShowInTaskbar = true,
                    TopMost = true
                };

                try
                {
                    browser = new ChromiumWebBrowser(content.InitialAddress)
                    {
                        Dock = DockStyle.Fill
                    };
                }
                catch (Exception e)
                {
                    Logger.Error("CEF dialog failed to create ChromiumWebBrowser.", e);
                    // A failed browser construction returns the empty list; the finally block
                    // still disposes the form.
                    return messages;
                }

                // The browser is disposed as soon as the modal loop ends, before messages is
                // returned.
                using (browser)
                {
                    // The handler collects messages and may close the form. Any parse or policy
                    // exception in it is logged as a warning and that one message is ignored.
                    browser.JavascriptMessageReceived += (_, args) =>
                    {
                        try
                        {
                            var raw = args.Message?.ToString();
                            if (string.IsNullOrEmpty(raw))
                            {
                                return;
                            }
                            // Only frames of the content's own origin may use the bridge.
                            if (!CefOrigin.SameOrigin(args.Frame?.Url, content.Origin))
                            {
                                return;
                            }
                            var envelope = JObject.Parse(raw);
                            // Unparsable page messages are only logged, and only at debug level;
                            // they never reach the policy.
                            if ((string)envelope["_type"] == "postmessage_raw")
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug("CEF dialog raw message: " + ForLog((string)envelope["data"]));
                                }
                                return;
                            }
                            LogMessage(envelope);
                            if (!messagePolicy.TryAccept(envelope, out var message, out var terminal))
                            {
                                return;
                            }
                            if (message != null)
                            {
                                messages.Add(message);
                            }
                            if (terminal)
                            {
                                // A terminal message with no payload, such as a cancellation type,
                                // closes the dialog with nothing added.
                                if (message == null)
                                {
                                    Logger.Warn("CEF dialog closed without a result.");
                                }
                                CloseForm(form, ref closeRequested);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Warn("CEF dialog message rejected.", e);
                        }
                    };

                    browser.ConsoleMessage += (_, args) =>
                    {
                        Logger.Debug($"CEF dialog [console.{args.Level}] {args.Message} ({args.Source}:{args.Line})");
                    };

                    browser.LoadError += (_, args) =>
                    {
                        // Aborted loads are skipped; every other load failure is logged with its
                        // URL and error text redacted.
                        if (args.ErrorCode != CefErrorCode.Aborted)
                        {
                            Logger.Warn($"CEF dialog load error {args.ErrorCode} on {ForLog(args.FailedUrl)}: {ForLog(args.ErrorText)}");
                        }
                    };

                    // The bridge is installed for URL content alone.
                    if (ShouldInjectBridge(content))
                    {
                        var bridgeScript = BuildBridgeInjectionScript(messagePolicy.TrustedOrigin);
                        browser.FrameLoadStart += (_, args) =>
                        {
                            // The script is injected into the main frame only, and only while it
                            // loads a page of the content's own origin.
                            if (!args.Frame.IsMain || !CefOrigin.SameOrigin(args.Url, content.Origin))
                            {
                                return;
                            }
                            args.Frame.ExecuteJavaScriptAsync(bridgeScript, "about:blank");
                        };
                    }

                    // Static HTML loads only after Chromium is ready; a navigation started during
                    // construction races the browser's own initialization.
                    var htmlContent = content as CefDialogHtml;
                    // Ensures the HTML is loaded once, even if the initialization event and the
                    // direct check below both see the browser ready.
                    var htmlLoaded = 0;
                    void LoadHtmlContent()
                    {
                        if (Interlocked.Exchange(ref htmlLoaded, 1) != 0)
                        {
                            return;
                        }
                        RegisterResources(browser, htmlContent.Resources);
                        // The resources are registered before navigation, so the page's requests
                        // for them are served. The fake URL gives the page its address and origin.
                        browser.LoadHtml(htmlContent.Html, htmlContent.FakeUrl.AbsoluteUri);
                    }
                    if (htmlContent != null)
                    {
                        browser.IsBrowserInitializedChanged += (_, __) =>
                        {
                            if (browser.IsBrowserInitialized)
                            {
                                LoadHtmlContent();
                            }
                        };
                        // Covers a browser that finished initializing before the handler was
                        // attached, in which case the event would not fire again.
                        if (browser.IsBrowserInitialized)
                        {
                            LoadHtmlContent();
                        }
                    }

                    // The handler consumes a raw key-down of key code 0x7B to open the developer
                    // tools.
                    browser.KeyboardHandler = new DevToolsKeyboardHandler(browser);

                    // Keep popups above the top-most dialog.
                    var popups = new TopMostPopupLifeSpanHandler();
                    browser.LifeSpanHandler = popups;
                    form.Controls.Add(browser);
                    form.FormClosed += (_, __) =>
                    {
                        // Marking the close first makes the timeout callback below return without
                        // logging a timeout or closing again.
                        Interlocked.Exchange(ref closeRequested, 1);
                        cts.Cancel();
                        popups.DemoteOpenPopups();
                    };
                    // Runs on the timer's thread when the timeout elapses, or synchronously when
                    // FormClosed cancels the token. In the second case the flag is already set, so
                    // the callback returns.
                    cts.Token.Register(() =>
                    {
                        if (Volatile.Read(ref closeRequested) != 0)
                        {
                            return;
                        }
                        Logger.Warn($"CEF dialog \"{formTitle}\" timed out after {timeout ?? DefaultTimeout}; forcing it closed.");
                        CloseForm(form, ref closeRequested);
                    });
                    // Blocks in the form's modal message loop until the form closes, whether the
                    // user closes it, a terminal message arrives or the timeout fires.
                    form.ShowDialog();
                }

                return messages;
            }
            finally
            {
                form?.Dispose();
            }
        }

        private static void RegisterResources(ChromiumWebBrowser browser, IReadOnlyList<CefDialogResource> resources)
        {
            // An empty list installs no factory and leaves any existing handler factory untouched.
            if (resources.Count == 0)
            {
                return;
            }
            // An existing ResourceRequestHandlerFactory is reused, so earlier registrations stay
            // in place; another factory type is replaced.
            var factory = browser.ResourceRequestHandlerFactory as ResourceRequestHandlerFactory;
            if (factory == null)
            {
                factory = new ResourceRequestHandlerFactory();
                browser.ResourceRequestHandlerFactory = factory;
            }
            foreach (var resource in resources)
            {
                // A failed registration is logged, and the remaining resources are still
                // registered.
                if (!factory.RegisterHandler(resource.Url.AbsoluteUri, resource.Bytes, resource.MimeType, resource.OneTimeUse))
                {
                    Logger.Error($"CEF dialog could not register resource {resource.Url.AbsoluteUri}.");
                }
            }
        }

        /// <summary>
        /// Logs the type of one bridge envelope; its data only at debug level and redacted.
        /// </summary>
        private static void LogMessage(JObject envelope)
        {
            // The type is read the same way TryAccept reads it, from the data's type or else the
            // envelope's type. It is logged at Info even when the message is later rejected.
            var type = (string)(envelope["data"] as JObject)?["type"] ?? (string)envelope["type"];
            Logger.Info("CEF dialog message type=\"" + type + "\"");
            if (!Logger.IsDebugEnabled)
            {
                return;
            }
            var data = envelope["data"]?.ToString();
            if (!string.IsNullOrEmpty(data))
            {
                Logger.Debug("CEF dialog message data=" + ForLog(data));
            }
        }

        /// <summary>Closes the dialog once; later requests are ignored.</summary>
        private static void CloseForm(Form form, ref int closeRequested)
        {
            // Only the first caller sees 0 and continues. Later calls from a terminal message, the
            // timeout or the form's own close do nothing.
            if (Interlocked.Exchange(ref closeRequested, 1) != 0)
            {
                return;
            }
            try
            {
                if (form.IsHandleCreated)
                {
                    // Callers run on browser or timer threads, so Close is queued onto the form's
                    // own thread rather than called directly.
                    form.BeginInvoke(new Action(form.Close));
                }
            }
            catch (ObjectDisposedException e)
            {
                // Expected during shutdown teardown; BeginInvoke on a disposed form.
                Logger.Info("Received ObjectDisposedException from form.BeginInvoke(form.Close), most likely on application exit.", e);
            }
            catch (InvalidOperationException e)
            {
                // Expected if the form lost its handle between IsHandleCreated and BeginInvoke.
                Logger.Info("Suppressing benign race: form.BeginInvoke(form.Close) failed because the dialog handle was no longer valid.", e);
            }
        }

        /// <summary>
        /// Intercepts one key to open the developer tools and passes every other key event to the
        /// browser.
        /// </summary>
        private sealed class DevToolsKeyboardHandler : IKeyboardHandler
        {
            private readonly ChromiumWebBrowser _browser;
            public DevToolsKeyboardHandler(ChromiumWebBrowser browser)
            {
                _browser = browser;
            }

            public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
            {
                // Returning true consumes the key-down, so the page never receives it.
                if (type == KeyType.RawKeyDown && windowsKeyCode == 0x7B)
                {
                    _browser.ShowDevTools();
                    return true;
                }

                return false;
            }

            public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
            {
                // Returning false for all key events lets the browser handle them normally.
                return false;
            }
        }
    }
}
