// Stand-in for Xilium.CefGlue.Common.Handlers (the CEF package is not served): the handler types a
// browser takes.
namespace Xilium.CefGlue.Common.Handlers;

public abstract class DialogHandler
{
    protected virtual bool OnFileDialog(CefBrowser browser, CefFileDialogMode mode, string title, string defaultFilePath,
        string[] acceptFilters, CefFileDialogCallback callback) => false;
}

public abstract class DragHandler
{
    protected virtual bool OnDragEnter(CefBrowser browser, CefDragData dragData, CefDragOperationsMask mask) => false;
}

public abstract class LifeSpanHandler
{
    protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName,
        CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures,
        CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings,
        ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess) => false;
}
