using System.Collections.Generic;
using CefSharp;
using CefSharp.Enums;
using log4net;

namespace Lornetec.CompareTool.ComparisonDisplay;

/// <summary>
/// Stops content from being dragged into the embedded viewer.
/// </summary>
public sealed class DragDropPreventionHandler : IDragHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DragDropPreventionHandler));
    
    bool IDragHandler.OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, DragOperationsMask mask)
    {
        /* Cancelling the drag enter event disables dropping files onto the page,
        but it also blocks the page's own HTML5 drag events. */
        dragData.Dispose();
        // True cancels the drag so nothing can be dropped on the page; the page's own HTML5 drag
        // and drop stops working too.
        return true;
    }

    public void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
        IList<DraggableRegion> regions)
    {
        // Only logged; the regions are not acted on.
        Log.Warn($"IDragHandler.OnDraggableRegionsChanged not supported");
    }
}
