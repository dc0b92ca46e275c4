// Stand-in for the CefSharp browser, frame and host interfaces (the CefSharp packages are not
// served). No Chromium runs: the host has no native window and takes key and resize notices
// without effect.
namespace CefSharp;

public interface IWebBrowser : IDisposable
{
    string Address { get; }

    bool IsBrowserInitialized { get; }

    IJavascriptObjectRepository JavascriptObjectRepository { get; }

    IResourceRequestHandlerFactory ResourceRequestHandlerFactory { get; set; }

    IBrowser GetBrowser();

    void Load(string url);
}

public interface IBrowser : IDisposable
{
    int Identifier { get; }

    bool IsPopup { get; }

    bool IsDisposed { get; }

    IFrame MainFrame { get; }

    IBrowserHost GetHost();

    void Reload(bool ignoreCache = false);
}

public interface IBrowserHost : IDisposable
{
    IntPtr GetWindowHandle();

    void SendKeyEvent(KeyEvent keyEvent);

    void NotifyMoveOrResizeStarted();

    void WasResized();

    void NotifyScreenInfoChanged();

    void WasHidden(bool hidden);

    void ShowDevTools();
}

public interface IFrame : IDisposable
{
    bool IsMain { get; }

    string Url { get; }

    void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
}

public interface IRequest
{
    string Url { get; }

    string Method { get; }
}

public interface IBrowserSettings
{
    uint? BackgroundColor { get; set; }
}

public class BrowserSettings : IBrowserSettings
{
    public BrowserSettings()
    {
    }

    /// <summary>Stand-in: without Chromium there is nothing to dispose, so the flag is only kept.</summary>
    public BrowserSettings(bool autoDispose)
    {
        AutoDispose = autoDispose;
    }

    public bool AutoDispose { get; }

    public uint? BackgroundColor { get; set; }

    public string DefaultEncoding { get; set; }
}

public struct KeyEvent
{
    public KeyEventType Type { get; set; }

    public CefEventFlags Modifiers { get; set; }

    public int WindowsKeyCode { get; set; }

    public int NativeKeyCode { get; set; }

    public bool IsSystemKey { get; set; }

    public char Character { get; set; }

    public char UnmodifiedCharacter { get; set; }

    public bool FocusOnEditableField { get; set; }
}

/// <summary>The stand-in browser behind a control: one main frame, a host without a native window.</summary>
internal sealed class StandInBrowser : IBrowser, IBrowserHost
{
    private static int lastIdentifier;
    private readonly List<KeyEvent> sentKeyEvents = new();

    private readonly Action reload;

    public StandInBrowser(StandInFrame mainFrame, Action reload, bool isPopup = false)
    {
        this.reload = reload;
        Identifier = Interlocked.Increment(ref lastIdentifier);
        MainFrame = mainFrame;
        IsPopup = isPopup;
    }

    public int Identifier { get; }

    public bool IsPopup { get; }

    public bool IsDisposed { get; private set; }

    public IFrame MainFrame { get; }

    public IReadOnlyList<KeyEvent> SentKeyEvents
    {
        get
        {
            lock (sentKeyEvents)
            {
                return sentKeyEvents.ToArray();
            }
        }
    }

    public IBrowserHost GetHost() => IsDisposed ? null : this;

    public IntPtr GetWindowHandle() => IntPtr.Zero;

    public void SendKeyEvent(KeyEvent keyEvent)
    {
        lock (sentKeyEvents)
        {
            sentKeyEvents.Add(keyEvent);
        }
    }

    public void NotifyMoveOrResizeStarted() { }

    public void WasResized() { }

    public void NotifyScreenInfoChanged() { }

    public void WasHidden(bool hidden) { }

    public void ShowDevTools() { }

    /// <summary>
    /// ignoreCache makes no difference here, since the owner's reload action runs either way;
    /// CefSharp bypasses the cache when it is true.
    /// </summary>
    public void Reload(bool ignoreCache = false) => reload?.Invoke();

    public void Dispose() => IsDisposed = true;
}

/// <summary>A frame that hands the script run in it to its owner, which records it.</summary>
internal sealed class StandInFrame : IFrame
{
    private readonly Action<string> executeScript;

    public StandInFrame(bool isMain, Func<string> url, Action<string> executeScript)
    {
        IsMain = isMain;
        this.url = url;
        this.executeScript = executeScript;
    }

    private readonly Func<string> url;

    public bool IsMain { get; }

    public string Url => url();

    /// <summary>
    /// Only the code reaches the owner; scriptUrl and startLine are dropped, whereas CEF uses them
    /// to place errors raised by the script.
    /// </summary>
    public void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1) => executeScript(code);

    public void Dispose() { }
}
