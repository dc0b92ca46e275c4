using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers;

/// <summary>
/// Drag handler that rejects every drag entering the browser and disposes its drag data.
/// </summary>
public class DefaultDragHandler : CefDragHandler
{
    /// <summary>
    /// Disposes the drag data and cancels the drag.
    /// </summary>
    protected override bool OnDragEnter(CefBrowser browser, CefDragData dragData, CefDragOperationsMask mask)
    {
        // Returning true cancels the drag, so nothing, files included, can be dropped onto the
        // page. The drag data is not used further.
        dragData.Dispose();
        return true;
    }

    /// <summary>
    /// Notifies application if a region has been defined for dragging with the
    /// mouse. Ignored.
    /// </summary>
    protected override void OnDraggableRegionsChanged(CefBrowser browser, CefFrame frame, CefDraggableRegion[] regions)
    {
    }
}
