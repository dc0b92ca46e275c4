// Stand-in for CefSharp.WebBrowserExtensions (the CefSharp packages are not served): the calls go to
// the browser's main frame and host, as CefSharp's do.
using System.Text;

namespace CefSharp;

public static class WebBrowserExtensions
{
    /// <summary>Runs script in the main frame without waiting for it; throws before the browser is initialised.</summary>
    public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
    {
        RequireBrowser(browser).MainFrame.ExecuteJavaScriptAsync(script);
    }

    public static void ShowDevTools(this IWebBrowser browser)
    {
        RequireBrowser(browser).GetHost()?.ShowDevTools();
    }

    public static void Reload(this IWebBrowser browser, bool ignoreCache = false)
    {
        RequireBrowser(browser).Reload(ignoreCache);
    }

    /// <summary>
    /// Registers <paramref name="html"/> (UTF-8) as the response for <paramref name="url"/> with the browser's
    /// resource factory and loads that address; false when the address cannot be registered.
    /// </summary>
    public static bool LoadHtml(this IWebBrowser browser, string html, string url, bool oneTimeUse = false)
    {
        if (browser.ResourceRequestHandlerFactory is not ResourceRequestHandlerFactory factory)
        {
            throw new InvalidOperationException("LoadHtml can only be used with the default ResourceRequestHandlerFactory implementation");
        }
        if (!factory.RegisterHandler(url, Encoding.UTF8.GetBytes(html), ResourceHandler.DefaultMimeType, oneTimeUse))
        {
            return false;
        }
        browser.Load(url);
        return true;
    }

    private static IBrowser RequireBrowser(IWebBrowser browser)
    {
        return browser.GetBrowser()
            ?? throw new InvalidOperationException("IBrowser instance is null. Browser has likely not finished initializing or is in the process of disposing.");
    }
}
