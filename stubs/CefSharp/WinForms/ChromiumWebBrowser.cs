// Stand-in for CefSharp.WinForms.ChromiumWebBrowser (the CefSharp packages are not served). The
// control exists in the WinForms tree and takes its address, handlers, resource factory and bound
// script objects; script run in it is recorded. It draws no page and no Chromium ever starts, so it
// never initialises by itself. The members under "Page side" belong to the stand-in only: they do
// what Chromium and a loaded page would, so the C# side of a host runs.
using System.ComponentModel;
using CefSharp.Event;

namespace CefSharp.WinForms;

public class ChromiumWebBrowser : Control, IWebBrowser
{
    private readonly JavascriptObjectRepository javascriptObjectRepository = new();
    private readonly List<string> executedScripts = new();
    private StandInBrowser browser;
    private volatile bool isBrowserInitialized;

    public ChromiumWebBrowser(string address)
    {
        Address = address;
    }

    public string Address { get; private set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IContextMenuHandler MenuHandler { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IDragHandler DragHandler { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ILifeSpanHandler LifeSpanHandler { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IRequestHandler RequestHandler { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IKeyboardHandler KeyboardHandler { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IDownloadHandler DownloadHandler { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IDialogHandler DialogHandler { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IResourceRequestHandlerFactory ResourceRequestHandlerFactory { get; set; } = new ResourceRequestHandlerFactory();

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IBrowserSettings BrowserSettings { get; set; } = new BrowserSettings();

    public IJavascriptObjectRepository JavascriptObjectRepository => javascriptObjectRepository;

    public bool IsBrowserInitialized => isBrowserInitialized;

    public event EventHandler IsBrowserInitializedChanged;

    public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

    public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

    public event EventHandler<StatusMessageEventArgs> StatusMessage;

    public event EventHandler<LoadErrorEventArgs> LoadError;

    public event EventHandler<AddressChangedEventArgs> AddressChanged;

    public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;

    public event EventHandler<JavascriptMessageReceivedEventArgs> JavascriptMessageReceived;

    /// <summary>Null until the browser is initialised, and again once it is disposed.</summary>
    public IBrowser GetBrowser() => browser is { IsDisposed: false } ? browser : null;

    public void Load(string url)
    {
        Address = url;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            browser?.Dispose();
            javascriptObjectRepository.Dispose();
        }
        base.Dispose(disposing);
    }

    private void RecordScript(string script)
    {
        lock (executedScripts)
        {
            executedScripts.Add(script);
        }
    }

    // ---- Page side (stand-in only) ----

    /// <summary>Every script run in the main frame, oldest first.</summary>
    public IReadOnlyList<string> ExecutedScripts
    {
        get
        {
            lock (executedScripts)
            {
                return executedScripts.ToArray();
            }
        }
    }

    /// <summary>What Chromium does once the native browser exists: the browser is created, the life-span handler told, the change raised.</summary>
    public void InitializeBrowser()
    {
        if (isBrowserInitialized)
        {
            return;
        }
        browser = new StandInBrowser(new StandInFrame(true, () => Address, RecordScript), () => RaiseLoadingStateChanged(true));
        isBrowserInitialized = true;
        LifeSpanHandler?.OnAfterCreated(this, browser);
        IsBrowserInitializedChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>What Chromium raises when the main frame starts or finishes loading.</summary>
    public void RaiseLoadingStateChanged(bool isLoading)
    {
        if (isLoading)
        {
            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(browser, browser?.MainFrame));
        }
        LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(browser, false, false, isLoading));
    }

    public void RaiseConsoleMessage(LogSeverity level, string message, string source = "", int line = 0)
    {
        ConsoleMessage?.Invoke(this, new ConsoleMessageEventArgs(browser, level, message, source, line));
    }

    public void RaiseStatusMessage(string value)
    {
        StatusMessage?.Invoke(this, new StatusMessageEventArgs(browser, value));
    }

    public void RaiseLoadError(CefErrorCode errorCode, string errorText, string failedUrl)
    {
        LoadError?.Invoke(this, new LoadErrorEventArgs(browser, browser?.MainFrame, errorCode, errorText, failedUrl));
    }

    /// <summary>What Chromium does when the main frame navigates (a link, a redirect): the request handler may cancel it; otherwise the address changes. True when it navigated.</summary>
    public bool Navigate(string url, bool userGesture = false, bool isRedirect = false)
    {
        var frame = browser?.MainFrame;
        if (RequestHandler != null && RequestHandler.OnBeforeBrowse(this, browser, frame, new Request(url), userGesture, isRedirect))
        {
            return false;
        }
        Address = url;
        AddressChanged?.Invoke(this, new AddressChangedEventArgs(browser, url));
        return true;
    }

    /// <summary>What page script's CefSharp.PostMessage(message) raises.</summary>
    public void PostMessage(object message)
    {
        JavascriptMessageReceived?.Invoke(this, new JavascriptMessageReceivedEventArgs(browser, browser?.MainFrame, message));
    }

    /// <summary>What page script's CefSharp.BindObjectAsync(names) does.</summary>
    public void BindObjectAsync(params string[] names) => javascriptObjectRepository.BindObjectAsync(names);

    /// <summary>What page script's call <paramref name="objectName"/>.<paramref name="jsMethodName"/>(args) does.</summary>
    public object InvokeBoundObject(string objectName, string jsMethodName, params object[] args)
        => javascriptObjectRepository.Invoke(objectName, jsMethodName, args);

    /// <summary>What a key press in the page sends to the keyboard handler first; true when it took the key.</summary>
    public bool SendKeyToHandler(KeyType type, int windowsKeyCode, CefEventFlags modifiers)
    {
        var handler = KeyboardHandler;
        if (handler == null)
        {
            return false;
        }
        var isShortcut = false;
        return handler.OnPreKeyEvent(this, browser, type, windowsKeyCode, 0, modifiers, false, ref isShortcut)
               || handler.OnKeyEvent(this, browser, type, windowsKeyCode, 0, modifiers, false);
    }
}
