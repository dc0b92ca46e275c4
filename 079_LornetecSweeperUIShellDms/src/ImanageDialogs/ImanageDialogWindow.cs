/*
 * Runs a window around a WebView that loads an iManage dialog page and relays the page's
 * postMessage traffic back to .NET. The constructor registers a JavaScript bridge object, injects
 * a forwarding script whenever the main frame's script context is created, and starts a timeout.
 * Each forwarded message reaches OnMessageReceived, where the DialogMessagePolicy decides whether
 * to collect it and whether to close. A close, a timeout or a failing constructor all end in
 * Dispose, which completes Completion with a snapshot of the collected messages.
 */
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebViewControl;

namespace Lornetec.Sweeper.UI.Shell.Dms.ImanageDialogs;

internal sealed class ImanageDialogWindow : Window, IDmsDialogWindow, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageDialogWindow));

    private readonly DialogMessagePolicy _policy;
    private readonly WebView _webView;
    /// <summary>
    /// Read and written only under _stateLock.
    /// </summary>
    private readonly List<JObject> _collectedMessages = new();
    private readonly object _stateLock = new();
    private readonly CancellationTokenSource _timeoutCts;
    /// <summary>
    /// RunContinuationsAsynchronously stops code awaiting Completion from running inline inside
    /// Dispose when TrySetResult is called.
    /// </summary>
    private readonly TaskCompletionSource<IReadOnlyList<JObject>> _completion =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly string _bridgeInjectionScript;
    /// <summary>
    /// Set by Dispose so that a close already queued by RequestCloseDialog does not call Close on a
    /// disposed window.
    /// </summary>
    private bool _suppressCancelOnClose;
    private bool _disposed;

    public ImanageDialogWindow(Uri url, string title, DialogMessagePolicy policy, TimeSpan timeout,
        IDmsDialogBrowserSetup browserSetup)
    {
        _policy = policy;
        _bridgeInjectionScript = BuildBridgeInjectionScript(policy.TrustedOrigin);
        _webView = new WebView();
        // The countdown starts at construction, so page loading counts toward the timeout.
        _timeoutCts = new CancellationTokenSource(timeout);

        try
        {
            Title = title;
            Width = 1100;
            Height = 800;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = true;
            Content = _webView;
            browserSetup.Apply(_webView, this);

            // The object must be registered before Address is set so that the injected script can
            // find window.lornetecDialogBridge on the first page.
            _webView.RegisterJavascriptObject("lornetecDialogBridge", new DialogBridge(OnMessageReceived));
            _webView.JavascriptContextCreated += OnJavascriptContextCreated;
            _webView.LoadFailed += OnLoadFailed;
            _webView.ResourceLoadFailed += OnResourceLoadFailed;
            KeyDown += OnDeveloperToolsShortcut;

            // The timeout callback runs on a timer thread, so it only posts the close to the UI
            // thread through RequestCloseDialog.
            _timeoutCts.Token.Register(() =>
            {
                Log.Warn($"iManage dialog timed out after {timeout}; closing.");
                RequestCloseDialog();
            });

            // Assigned last so navigation starts only after every handler and the bridge object
            // are in place.
            _webView.Address = url.AbsoluteUri;
        }
        catch
        {
            // Dispose also completes Completion, here with an empty list, before the exception is
            // rethrown.
            Dispose();
            throw;
        }
    }

    public Task<IReadOnlyList<JObject>> Completion => _completion.Task;

    internal static string BuildBridgeInjectionScript(Uri trustedOrigin)
    {
        var trustedOriginLiteral = JsonConvert.SerializeObject(trustedOrigin.GetLeftPart(UriPartial.Authority));

        // The script installs at most once per page using the window flag and does nothing on
        // pages from another origin. It forwards only message events whose origin matches. Data
        // that parses is wrapped with _type 'postmessage' and its type, while data that makes
        // JSON.parse throw is sent as 'postmessage_raw', cut to 2000 characters.
        return "(function () {\r\n" +
               "  if (window.__lornetecBridgeInstalled) return;\r\n" +
               $"  var TRUSTED_ORIGIN = {trustedOriginLiteral};\r\n" +
               "  if (location.origin !== TRUSTED_ORIGIN) return;\r\n" +
               "  window.__lornetecBridgeInstalled = true;\r\n" +
               "\r\n" +
               "  function post(payload) {\r\n" +
               "    try {\r\n" +
               "      var bridge = window.lornetecDialogBridge;\r\n" +
               "      if (bridge && typeof bridge.post === 'function') bridge.post(JSON.stringify(payload));\r\n" +
               "    } catch (e) { }\r\n" +
               "  }\r\n" +
               "\r\n" +
               "  function forward(data, origin) {\r\n" +
               "    try {\r\n" +
               "      var msg = (typeof data === 'string') ? JSON.parse(data) : data;\r\n" +
               "      post({ _type: 'postmessage', type: msg && msg.type, origin: origin || location.origin, data: msg });\r\n" +
               "    } catch (e) {\r\n" +
               "      post({ _type: 'postmessage_raw', data: String(data).substring(0, 2000), origin: origin || location.origin });\r\n" +
               "    }\r\n" +
               "  }\r\n" +
               "\r\n" +
               "  window.addEventListener('message', function (e) {\r\n" +
               "    if (e.origin !== TRUSTED_ORIGIN) return;\r\n" +
               "    forward(e.data, e.origin);\r\n" +
               "  });\r\n" +
               "})();";
    }

    private void OnJavascriptContextCreated(string frameName)
    {
        // A non-empty frame name means a child frame; only the main frame gets the script.
        if (!string.IsNullOrEmpty(frameName))
        {
            return;
        }

        _webView.ExecuteScript(_bridgeInjectionScript);
    }

    private void OnLoadFailed(string url, int errorCode, string errorText)
    {
        Log.Warn($"iManage dialog load failed url={url} errorCode={errorCode}");
    }

    private void OnResourceLoadFailed(string url)
    {
        Log.Debug($"iManage dialog resource load failed: {url}");
    }

    private void OnDeveloperToolsShortcut(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.F12)
        {
            return;
        }

        _webView.ShowDeveloperTools();
        e.Handled = true;
    }

    /// <summary>
    /// Receives the JSON string that the injected script posts. Raw messages are only logged and
    /// never reach the policy. Any parse or policy exception is logged and swallowed so that a bad
    /// message cannot break the bridge call.
    /// </summary>
    private void OnMessageReceived(string message)
    {
        try
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            var json = JObject.Parse(message);
            var type = json["_type"]?.Value<string>();

            if (type == "postmessage_raw")
            {
                Log.Info("iManage dialog raw message: " + TruncateForLog(json["data"]?.Value<string>(), 2000));
                return;
            }

            LogDialogMessage(json);

            // A false result drops the message. A true result can still carry a null
            // acceptedMessage with closeDialog set, which is the close-without-result path below.
            if (!_policy.TryAccept(json, out var acceptedMessage, out var closeDialog))
            {
                return;
            }

            if (acceptedMessage is not null)
            {
                lock (_stateLock)
                {
                    _collectedMessages.Add(acceptedMessage);
                }
            }

            if (closeDialog)
            {
                if (acceptedMessage is null)
                {
                    Log.Warn("iManage dialog closed without a result.");
                }
                RequestCloseDialog();
            }
        }
        catch (Exception ex)
        {
            Log.Warn("iManage dialog message rejected.", ex);
        }
    }

    private static void LogDialogMessage(JObject message)
    {
        // Prefers the page's own data.type over the type copied onto the wrapper.
        var type = ((message["data"] as JObject)?["type"])?.Value<string>()
                   ?? message["type"]?.Value<string>();
        var data = message["data"]?.ToString();
        Log.Info($"iManage dialog message type=\"{type}\"" + (string.IsNullOrEmpty(data) ? "" : $" data={TruncateForLog(data)}"));
    }

    private static string TruncateForLog(string value, int maxLength = 500)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "";
        }

        // A 600-character value with the default limit gives its first 500 characters followed by
        // "…".
        return value.Length <= maxLength ? value : value[..maxLength] + "…";
    }

    /// <summary>
    /// Can be called from any thread, because the Close is posted to the UI thread and skipped once
    /// Dispose has run.
    /// </summary>
    private void RequestCloseDialog()
    {
        DispatchUiAction(() =>
        {
            if (_suppressCancelOnClose)
            {
                return;
            }

            Close();
        }, "Closing the iManage dialog failed.");
    }

    /// <summary>
    /// Exceptions from Post itself and from the posted action are both logged instead of thrown, so
    /// timer and bridge callers never see them.
    /// </summary>
    private static void DispatchUiAction(Action action, string failureMessage)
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
                    Log.Warn(failureMessage, ex);
                }
            });
        }
        catch (Exception ex)
        {
            Log.Warn(failureMessage, ex);
        }
    }

    /// <summary>
    /// Dispose runs before base.OnClosed, so Completion is set as soon as the window closes.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        Dispose();
        base.OnClosed(e);
    }

    /// <summary>
    /// The _disposed flag makes repeated calls return early. The method detaches handlers, stops
    /// the timeout, publishes the messages and posts WebView disposal to the UI thread.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _suppressCancelOnClose = true;

        KeyDown -= OnDeveloperToolsShortcut;
        _webView.JavascriptContextCreated -= OnJavascriptContextCreated;
        _webView.LoadFailed -= OnLoadFailed;
        _webView.ResourceLoadFailed -= OnResourceLoadFailed;
        // After disposal the timeout can no longer fire and request a close.
        _timeoutCts.Dispose();

        IReadOnlyList<JObject> messages;
        lock (_stateLock)
        {
            // ToArray takes a copy, so the published result does not change if the collection is
            // added to afterwards.
            messages = _collectedMessages.ToArray();
        }

        _completion.TrySetResult(messages);

        DispatchUiAction(() => _webView.Dispose(), "Disposing the iManage dialog WebView failed.");
        GC.SuppressFinalize(this);
    }
}
