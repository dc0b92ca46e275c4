// Stand-in for Xilium.CefGlue (the CEF package is not served): only the members the code calls.
namespace Xilium.CefGlue;

/// <summary>Native CEF objects are disposable wrappers; the stand-in holds no native handle.</summary>
public abstract class CefBaseObject : IDisposable
{
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}

public sealed class CefBrowser : CefBaseObject
{
    private static int _lastIdentifier;
    private readonly CefBrowserHost _host = new();

    public int Identifier { get; } = Interlocked.Increment(ref _lastIdentifier);

    public CefBrowserHost GetHost() => _host;
}

public sealed class CefBrowserHost : CefBaseObject
{
    public void NotifyMoveOrResizeStarted() { }

    public void WasResized() { }

    public void WasHidden(bool wasHidden) { }

    public void Invalidate(CefPaintElementType type) { }

    /// <summary>The stand-in browser has no native window: always zero.</summary>
    public IntPtr GetWindowHandle() => IntPtr.Zero;

    public void CloseBrowser(bool forceClose = false) { }

    /// <summary>The stand-in creates no browser, so the client's OnAfterCreated is never called.</summary>
    public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url) { }

    /// <summary>No DevTools agent runs in the stand-in: the observer is refused (null).</summary>
    public CefRegistration AddDevToolsMessageObserver(CefDevToolsMessageObserver observer) => null;

    /// <summary>No DevTools agent runs in the stand-in: 0, the command was not sent.</summary>
    public int ExecuteDevToolsMethod(int messageId, string method, CefDictionaryValue parameters) => 0;
}

/// <summary>CEF's network error codes (net_error_list.h).</summary>
public enum CefErrorCode
{
    /// <summary>The request was aborted, e.g. a navigation cancelled before it completed.</summary>
    Aborted = -3,
}

public enum CefPaintElementType
{
    View = 0,
    Popup = 1,
}

public sealed class CefFrame : CefBaseObject
{
}

public sealed class CefRequest : CefBaseObject
{
    public string Url { get; set; } = "";
}

public sealed class CefResponse : CefBaseObject
{
    public string MimeType { get; set; } = "";

    public int Status { get; set; }

    public string StatusText { get; set; } = "";
}

public sealed class CefCallback : CefBaseObject
{
}

public sealed class CefResourceSkipCallback : CefBaseObject
{
}

public sealed class CefResourceReadCallback : CefBaseObject
{
}

/// <summary>Hands the browser its handlers; a null handler means CEF's default behaviour.</summary>
public abstract class CefClient : CefBaseObject
{
    protected virtual CefLifeSpanHandler GetLifeSpanHandler() => null;

    protected virtual CefDisplayHandler GetDisplayHandler() => null;

    protected virtual CefFocusHandler GetFocusHandler() => null;
}

public sealed class CefWindowInfo : CefBaseObject
{
    public static CefWindowInfo Create() => new();

    public IntPtr ParentHandle { get; private set; }

    public string WindowName { get; private set; } = "";

    public Platform.Windows.WindowStyle Style { get; set; }

    public Platform.Windows.WindowStyleEx StyleEx { get; set; }

    /// <summary>A visible, clipped popup window under <paramref name="parentHandle"/> (CEF's Windows defaults).</summary>
    public void SetAsPopup(IntPtr parentHandle, string windowName)
    {
        ParentHandle = parentHandle;
        WindowName = windowName;
        Style = Platform.Windows.WindowStyle.WS_OVERLAPPEDWINDOW | Platform.Windows.WindowStyle.WS_CLIPCHILDREN
            | Platform.Windows.WindowStyle.WS_CLIPSIBLINGS | Platform.Windows.WindowStyle.WS_VISIBLE;
    }
}

public sealed class CefBrowserSettings
{
}

public sealed class CefPopupFeatures
{
    public int? X { get; set; }

    public int? Y { get; set; }

    public int? Width { get; set; }

    public int? Height { get; set; }
}

public sealed class CefDictionaryValue : CefBaseObject
{
    private readonly Dictionary<string, string> _strings = new();

    public static CefDictionaryValue Create() => new();

    public bool SetString(string key, string value)
    {
        _strings[key] = value;
        return true;
    }
}

public sealed class CefContextMenuParams : CefBaseObject
{
}

public sealed class CefMenuModel : CefBaseObject
{
    private readonly List<string> _items = new();

    public bool Clear()
    {
        _items.Clear();
        return true;
    }
}

public sealed class CefDragData : CefBaseObject
{
}

public sealed class CefDraggableRegion
{
}

public sealed class CefDownloadItem : CefBaseObject
{
}

public sealed class CefBeforeDownloadCallback : CefBaseObject
{
    public void Continue(string downloadPath, bool showDialog) { }
}

public enum CefWindowOpenDisposition
{
    Unknown,
    CurrentTab,
    SingletonTab,
    NewForegroundTab,
    NewBackgroundTab,
    NewPopup,
    NewWindow,
    SaveToDisk,
    OffTheRecord,
    IgnoreAction,
}

[Flags]
public enum CefDragOperationsMask : uint
{
    None = 0,
    Copy = 1,
    Link = 2,
    Generic = 4,
    Private = 8,
    Move = 16,
    Delete = 32,
    Every = uint.MaxValue,
}

public enum CefFileDialogMode
{
    Open,
    OpenMultiple,
    OpenFolder,
    Save,
}

/// <summary>Settles a file dialog request; the stand-in has no browser waiting on it.</summary>
public sealed class CefFileDialogCallback : CefBaseObject
{
    public void Continue(string[] filePaths)
    {
    }

    public void Cancel()
    {
    }
}
