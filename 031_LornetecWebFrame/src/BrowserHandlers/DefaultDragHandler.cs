using System.Collections.Generic;
using CefSharp;
using CefSharp.Enums;

namespace Lornetec.WebFrame.BrowserHandlers;

/// <summary>
/// Simple drag handler that disables drag and drop functionality.
/// </summary>
public class DefaultDragHandler : IDragHandler
{
    public bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, DragOperationsMask mask)
    {
        //A simple example of how to disable DragDrop for windowless and non-windowless rendering
        // could also check DragOperationsMask to make this more specific.
        dragData.Dispose();
        return true;
    }

    public void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions)
    {

    }
}
