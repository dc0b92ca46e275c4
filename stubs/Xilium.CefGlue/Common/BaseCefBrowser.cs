// Stand-in for Xilium.CefGlue.Common (the CEF package is not served): the browser wrapper takes
// its handlers; no Chromium browser is ever created behind it.
using Xilium.CefGlue.Common.Handlers;

namespace Xilium.CefGlue.Common;

public class BaseCefBrowser
{
    public DialogHandler DialogHandler { get; set; }

    public DragHandler DragHandler { get; set; }

    public LifeSpanHandler LifeSpanHandler { get; set; }

    /// <summary>The CEF browser; null because the stand-in never creates one.</summary>
    internal CefBrowser UnderlyingBrowser { get; set; }

    public bool IsBrowserInitialized => UnderlyingBrowser != null;
}
