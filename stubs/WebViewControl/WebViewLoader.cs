// Stand-in for WebViewControl.WebViewLoader (the WebViewControl-Avalonia package is not served):
// the static list of custom schemes that browsers are set up with.
namespace WebViewControl;

internal static class WebViewLoader
{
    internal static string[] CustomSchemes { get; set; } = Array.Empty<string>();
}
