/*
 * Hosts a WebView whose page HTML is served from memory at pageUrl. The window exposes one bridge
 * object, and every posted JSON message is checked by DialogMessagePolicy. Accepted envelopes are
 * collected. Sign-in status messages go to a callback instead. A terminal message, the timeout, or
 * any ordinary close ends the dialog. Dispose then places a snapshot of the collected envelopes
 * into Completion. An optional local file can be served once at a fixed URL. Close and WebView
 * disposal are posted to the UI thread, so bridge and timer callbacks can request them from other
 * threads.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using log4net;
using Newtonsoft.Json.Linq;
using WebViewControl;
using Lornetec.Dms.Quaritra;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

namespace Lornetec.Sweeper.UI.Shell.Dms.QuaritraDialogs;

/// <summary>
/// Top-level window hosting the Renvobex 365 WebView. Modal owner is the app
/// main window (set by <see cref="DmsDialogWindowHost"/>); the window is
/// centred on its owner.
/// </summary>
internal sealed class QuaritraDialogWindow : Window, IDmsDialogWindow, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(QuaritraDialogWindow));

    private readonly Uri     _pageUrl;
    private readonly string  _html;

    // Transport is the only registered JS object. Every message is forwarded
    // to C# for policy validation.
    private readonly DialogMessagePolicy _policy;
    private readonly WebView             _webView;

    private readonly QuaritraDialogResource? _resource;                 // served exactly once (see _resourceServed)
    private readonly Action<bool>?        _onSignInReported;
    private readonly bool                 _closeOnAuthenticated;
    /// <summary>
    /// OnWebMessage adds envelopes while Dispose copies them, so both go through _receivedLock.
    /// </summary>
    private readonly List<JObject>        _received = new();
    private readonly object               _receivedLock = new();
    private readonly CancellationTokenSource _timeout;
    /// <summary>
    /// RunContinuationsAsynchronously keeps code awaiting Completion from running inline inside
    /// Dispose on the close path.
    /// </summary>
    private readonly TaskCompletionSource<IReadOnlyList<JObject>> _outcome =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
    private int  _resourceServed;   // Interlocked: 0 = not yet, 1 = served
    /// <summary>
    /// Set by Dispose. A close that was queued earlier checks this flag and skips Close once
    /// disposal has happened.
    /// </summary>
    private bool _closing;
    private bool _disposed;

    public QuaritraDialogWindow(
        Uri pageUrl,
        string html,
        string title,
        DialogMessagePolicy policy,
        TimeSpan timeout,
        IDmsDialogBrowserSetup browserSetup,
        QuaritraDialogResource? resource = null,
        Action<bool>? onSignInReported = null,
        bool closeOnAuthenticated = false)
    {
        _pageUrl              = pageUrl;
        _html                 = html;
        _policy               = policy;
        _resource             = resource;
        _onSignInReported     = onSignInReported;
        _closeOnAuthenticated = closeOnAuthenticated;

        _webView = new WebView();
        // The timer starts here, so the timeout counts from construction rather than from when the
        // window is shown.
        _timeout = new CancellationTokenSource(timeout);
        // If setup fails, Dispose unhooks the handlers, completes Completion with an empty list
        // and queues WebView disposal before the exception is rethrown.
        try {
            Title                 = title;
            Width                 = 1100;
            Height                = 800;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar         = true;
            Content               = _webView;
            browserSetup.Apply(_webView, this);

            // The bridge is registered before Address is set, so it is in place before navigation
            // begins.
            _webView.RegisterJavascriptObject(
                DialogBridge.ObjectName,
                new DialogBridge(OnWebMessage));
            _webView.BeforeResourceLoad += OnBeforeResourceLoad;
            _webView.LoadFailed         += OnLoadFailed;
            _webView.ResourceLoadFailed += OnResourceLoadFailed;

            KeyDown += OnKeyDown;
            // The token callback runs on a timer thread, and RequestClose moves the actual close
            // onto the UI thread.
            _timeout.Token.Register(() =>
            {
                Log.Warn($"Renvobex 365 dialog timed out after {timeout}; closing.");
                RequestClose();
            });

            // Navigation comes last, after every handler is attached. OnBeforeResourceLoad answers
            // the request for this URL with _html.
            _webView.Address = _pageUrl.AbsoluteUri;
        }
        catch {
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// This task completes only in Dispose. An empty list means no envelope was accepted.
    /// </summary>
    public Task<IReadOnlyList<JObject>> Completion => _outcome.Task;

    private void OnBeforeResourceLoad(ResourceHandler handler)
    {
        try {
            // A URL that cannot be parsed is left to the WebView's default loading.
            if (!Uri.TryCreate(handler.Url, UriKind.Absolute, out var url))
                return;

            // The dialog page: served from the in-memory bootstrap.
            if (IsSameResource(url, _pageUrl)) {
                handler.RespondWithText(_html);
                return;
            }

            // Any other URL, including every tenant page request, loads normally.
            if (_resource is null || !IsSameResource(url, _resource.Url))
                return;

            // Served exactly once: a repeat is a refusal.
            if (Interlocked.Exchange(ref _resourceServed, 1) != 0) {
                Log.Warn("Renvobex 365 dialog refused a repeat fetch of the output transfer URL.");
                handler.Cancel();
                return;
            }

            // The whole file is read into memory. A read error falls into the catch below and
            // cancels the request.
            byte[] bytes = System.IO.File.ReadAllBytes(_resource.FilePath);
            handler.RespondWith(new MemoryStream(bytes), Path.GetExtension(_resource.FilePath));
            // overwrite: true replaces any Content-Type already set, so the body is always typed
            // as raw bytes.
            handler.SetHeaderByName("Content-Type", "application/octet-stream", overwrite: true);
        }
        catch (Exception ex) {
            Log.Error("Renvobex 365 dialog failed to serve " + handler.Url, ex);
            handler.Cancel();
        }
    }

    /// <summary>Same origin and same path.</summary>
    private static bool IsSameResource(Uri url, Uri expected) =>
        DialogOrigin.SameOrigin(url, expected)
        && string.Equals(url.AbsolutePath, expected.AbsolutePath, StringComparison.Ordinal);

    /// <summary>
    /// Load failures are only logged. They do not close the dialog or complete Completion.
    /// </summary>
    private void OnLoadFailed(string url, int errorCode, string errorMessage)
    {
        Log.Warn($"Renvobex 365 dialog load failed url={url} errorCode={errorCode}");
    }

    private void OnResourceLoadFailed(string url)
    {
        Log.Debug("Renvobex 365 dialog resource load failed: " + url);
    }

    /// <summary>
    /// F12 opens the WebView developer tools, and every other key passes through unhandled.
    /// </summary>
    private void OnKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        if (e.Key != Avalonia.Input.Key.F12) return;
        _webView.ShowDeveloperTools();
        e.Handled = true;
    }

    private void OnWebMessage(string? json)
    {
        try {
            // Null or empty posts are dropped silently. Invalid JSON throws, and the catch below
            // logs and ignores it.
            if (string.IsNullOrEmpty(json)) return;
            var obj = JObject.Parse(json);

            // Transport diagnostics only.
            LogMessageType(obj);

            // A rejected message changes nothing. done marks a message that ends the dialog, and
            // envelope can be null even when the message is accepted.
            if (!_policy.TryAccept(obj, out var envelope, out var done)) return;

            // Sign-in status is a separate signal, not an outcome the host may act on.
            if (QuaritraBootstrapBuilder.SignedInReportedBy(envelope?["type"]?.Value<string>()) is { } signedIn) {
                ReportOnMainThread(signedIn);
                return;
            }

            if (envelope is not null) {
                lock (_receivedLock)
                    _received.Add(envelope);
            }
            if (done)
            {
                // A terminal message without an envelope still closes the dialog. Completion then
                // holds only envelopes accepted earlier.
                if (envelope is null)
                    Log.Warn("Renvobex 365 dialog closed without a result.");
                RequestClose();
            }
        }
        catch (Exception ex) {
            Log.Warn("Renvobex 365 dialog message rejected.", ex);
        }
    }

    /// <summary>
    /// The callback runs on the calling thread. The finally block still requests the close on a
    /// successful sign-in, even if the callback throws.
    /// </summary>
    private void ReportOnMainThread(bool signedIn)
    {
        try {
            _onSignInReported?.Invoke(signedIn);
        } finally {
            // Success closes the dialog once the caller has recorded it;
            // sign-out does not close it.
            if (signedIn && _closeOnAuthenticated)
                RequestClose();
        }
    }

    /// <summary>
    /// If two closes are queued, the first Close runs OnClosed and Dispose sets _closing. The
    /// second then returns without calling Close.
    /// </summary>
    private void RequestClose()
    {
        PostToMainThread(() =>
        {
            if (_closing) return;
            Close();
        }, "Closing the Renvobex 365 dialog failed.");
    }

    /// <summary>
    /// Disposes the WebView on the UI thread.
    /// </summary>
    private void DisposeOnMainThread()
    {
        PostToMainThread(() => _webView.Dispose(), "Disposing the Renvobex 365 dialog WebView failed.");
    }

    /// <summary>
    /// Posts to the UI thread without blocking the caller.
    /// </summary>
    private static void PostToMainThread(Action action, string failureMessage)
    {
        try {
            Dispatcher.UIThread.Post(() => {
                try {
                    action();
                } catch (Exception ex) {
                    Log.Warn(failureMessage, ex);
                }
            });
        } catch (Exception ex) {
            Log.Warn(failureMessage, ex);
        }
    }

    /// <summary>
    /// A close from a message, from the timeout or from the user all arrive here, so Completion is
    /// completed on every close path.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        Dispose();
        base.OnClosed(e);
    }

    /// <summary>
    /// A second call returns at once. Handlers are unhooked before the snapshot is taken, and
    /// TrySetResult ignores any later attempt to complete.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _closing = true;
        KeyDown -= OnKeyDown;
        _webView.BeforeResourceLoad -= OnBeforeResourceLoad;
        _webView.LoadFailed         -= OnLoadFailed;
        _webView.ResourceLoadFailed -= OnResourceLoadFailed;
        _timeout.Dispose();
        IReadOnlyList<JObject> received;
        lock (_receivedLock)
            received = _received.ToArray();
        _outcome.TrySetResult(received);
        // WebView disposal is queued, so it happens after Dispose has returned.
        DisposeOnMainThread();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// data.type is preferred over the top-level type. When neither exists, the logged type is
    /// empty.
    /// </summary>
    private void LogMessageType(JObject envelope)
    {
        var type = (envelope["data"] as JObject)?["type"]?.Value<string>()
                ?? envelope["type"]?.Value<string>();
        Log.Info($"Renvobex 365 dialog message type=\"{type}\"");
    }
}
