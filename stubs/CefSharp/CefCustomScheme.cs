// Stand-in for CefSharp's CefCustomScheme (the CefSharp packages are not served): a custom scheme's
// name, domain and the factory that serves its requests, as registered in the CefSettings.
namespace CefSharp;

public class CefCustomScheme
{
    public string SchemeName { get; set; }

    public string DomainName { get; set; }

    public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
}
