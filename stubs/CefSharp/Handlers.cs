// Stand-in for the CefSharp handler interfaces the parts implement or pass on (the CefSharp
// packages are not served). Signatures follow CefSharp's; without Chromium nothing calls them
// except the stand-in's page side.
using CefSharp.Enums;

namespace CefSharp;

public interface ILifeSpanHandler
{
    bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName,
        WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo,
        IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);

    void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);

    bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser);

    void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
}

public interface IKeyboardHandler
{
    bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode,
        CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);

    bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode,
        CefEventFlags modifiers, bool isSystemKey);
}

public interface IContextMenuHandler
{
    void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);

    bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters,
        CefMenuCommand commandId, CefEventFlags eventFlags);

    void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);

    bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters,
        IMenuModel model, IRunContextMenuCallback callback);
}

public interface IDragHandler
{
    bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, DragOperationsMask mask);

    void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions);
}

public interface IDownloadHandler
{
    bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod);

    bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);

    void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
}

/// <summary>Handles window.alert / confirm / prompt and file dialogs; the parts only pass one on.</summary>
public interface IDialogHandler
{
}

/// <summary>
/// Declares no members in this stub, unlike CefSharp's, which exposes details of the click such as
/// its position, link and selected text.
/// </summary>
public interface IContextMenuParams
{
}

/// <summary>
/// Only Clear is declared in this stub; CefSharp's menu model also adds, removes and queries items.
/// </summary>
public interface IMenuModel
{
    bool Clear();
}

public interface IRunContextMenuCallback : IDisposable
{
}

public interface IDragData : IDisposable
{
}

public struct DraggableRegion
{
    public int Width { get; set; }

    public int Height { get; set; }

    public int X { get; set; }

    public int Y { get; set; }

    public bool Draggable { get; set; }
}

/// <summary>
/// Only these four properties are present in this stub; CefSharp's DownloadItem also reports size,
/// progress and state.
/// </summary>
public class DownloadItem
{
    public string Url { get; set; }

    public string SuggestedFileName { get; set; }

    public string FullPath { get; set; }

    public string MimeType { get; set; }
}

public interface IBeforeDownloadCallback : IDisposable
{
    bool IsDisposed { get; }

    void Continue(string downloadPath, bool showDialog);
}

public interface IDownloadItemCallback : IDisposable
{
}

public interface IPopupFeatures
{
}

public interface IWindowInfo
{
}
