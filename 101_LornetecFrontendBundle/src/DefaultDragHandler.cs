/*
 * Cancels every drag that enters the browser: after disposing the drag data it receives,
 * OnDragEnter returns true, which tells CEF to refuse it.
 */
using System.Collections.Generic;
using CefSharp;
using CefSharp.Enums;

namespace Lornetec.FrontendBundle
{
    public class DefaultDragHandler : IDragHandler
    {
        public bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, 
            DragOperationsMask mask)
        {
            dragData.Dispose();
            return true;
        }

        public void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, 
            IList<DraggableRegion> regions)
        {
        }
    }
}
