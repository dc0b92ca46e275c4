// Stand-in for CefSharp's request handler interface and its CefSharp.Handler.RequestHandler base
// class (the CefSharp packages are not served). Only the navigation check the parts override is
// here; the stand-in control's page side asks it before each navigation, as Chromium would.
namespace CefSharp
{
    public interface IRequestHandler
    {
        /// <summary>Called before a frame navigates; true cancels the navigation.</summary>
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
    }
}

namespace CefSharp.Handler
{
    /// <summary>Default request handler: lets every navigation through unless a subclass says otherwise.</summary>
    public class RequestHandler : IRequestHandler
    {
        bool IRequestHandler.OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
            => OnBeforeBrowse(chromiumWebBrowser, browser, frame, request, userGesture, isRedirect);

        protected virtual bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
            => false;
    }
}
