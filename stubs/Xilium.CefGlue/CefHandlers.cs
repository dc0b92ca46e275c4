// Stand-in for Xilium.CefGlue (the CEF package is not served): the handler base classes the code
// derives from. Nothing calls them, because no browser runs.
namespace Xilium.CefGlue;

public abstract class CefSchemeHandlerFactory : CefBaseObject
{
    protected abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);
}

public abstract class CefResourceHandler : CefBaseObject
{
    protected abstract bool Open(CefRequest request, out bool handleRequest, CefCallback callback);

    [Obsolete]
    protected virtual bool ProcessRequest(CefRequest request, CefCallback callback) => false;

    protected abstract void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl);

    protected abstract bool Skip(long bytesToSkip, out long bytesSkipped, CefResourceSkipCallback callback);

    protected abstract bool Read(Stream response, int bytesToRead, out int bytesRead, CefResourceReadCallback callback);

    [Obsolete]
    protected virtual bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
    {
        bytesRead = 0;
        return false;
    }

    protected abstract void Cancel();
}

public abstract class CefContextMenuHandler : CefBaseObject
{
    protected virtual void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model) { }
}

public abstract class CefDragHandler : CefBaseObject
{
    protected virtual bool OnDragEnter(CefBrowser browser, CefDragData dragData, CefDragOperationsMask mask) => false;

    protected virtual void OnDraggableRegionsChanged(CefBrowser browser, CefFrame frame, CefDraggableRegion[] regions) { }
}

public abstract class CefKeyboardHandler : CefBaseObject
{
    protected virtual bool OnKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr osEvent) => false;
}

public abstract class CefLifeSpanHandler : CefBaseObject
{
    protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName,
        CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures,
        CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings,
        ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess) => false;

    protected virtual void OnAfterCreated(CefBrowser browser) { }

    protected virtual void OnBeforeClose(CefBrowser browser) { }
}

public abstract class CefDisplayHandler : CefBaseObject
{
    protected virtual void OnTitleChange(CefBrowser browser, string title) { }
}

public abstract class CefDownloadHandler : CefBaseObject
{
    protected virtual bool CanDownload(CefBrowser browser, string url, string requestMethod) => true;

    protected abstract void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback);
}

/// <summary>
/// CEF's key event also carries the native key code, the character values and further fields; this
/// stub has only the type, modifiers and Windows key code.
/// </summary>
public sealed class CefKeyEvent
{
    public CefKeyEventType EventType { get; set; }

    public CefEventFlags Modifiers { get; set; }

    public int WindowsKeyCode { get; set; }
}

public enum CefKeyEventType
{
    RawKeyDown = 0,
    KeyDown,
    KeyUp,
    Char,
}

/// <summary>
/// CEF defines more flags after CommandDown, such as NumLockOn and IsKeyPad; this stub stops at
/// CommandDown.
/// </summary>
[Flags]
public enum CefEventFlags : uint
{
    None = 0,
    CapsLockOn = 1 << 0,
    ShiftDown = 1 << 1,
    ControlDown = 1 << 2,
    AltDown = 1 << 3,
    LeftMouseButton = 1 << 4,
    MiddleMouseButton = 1 << 5,
    RightMouseButton = 1 << 6,
    CommandDown = 1 << 7,
}
