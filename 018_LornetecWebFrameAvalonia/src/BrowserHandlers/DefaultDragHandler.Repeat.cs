/*
 * Rejects drag-and-drop onto the page through CEF's drag-enter callback and ignores
 * draggable-region updates.
 */
using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers
{
    /// <summary>
    /// Rejects drags onto the page content.
    /// </summary>
    public class DefaultDragHandler : CefDragHandler
    {
        protected override bool OnDragEnter(CefBrowser browser, CefDragData dragData, CefDragOperationsMask mask)
        {
            dragData.Dispose();
            // Returning true tells CEF to cancel the drag, so the page never receives it; the drag
            // data is disposed because it is not read.
            return true;
        }

        protected override void OnDraggableRegionsChanged(CefBrowser browser, CefFrame frame,
            CefDraggableRegion[] regions)
        {
        }
    }
}
