// Stand-in for Xilium.CefGlue (the CEF package is not served): CEF's MIME lookup, answered from a
// small table of the types a web bundle serves. Unknown extensions give null, as in CEF.
namespace Xilium.CefGlue;

public static class CefRuntime
{
    private static readonly Dictionary<string, string> MimeTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["html"] = "text/html",
        ["htm"] = "text/html",
        ["js"] = "text/javascript",
        ["mjs"] = "text/javascript",
        ["css"] = "text/css",
        ["json"] = "application/json",
        ["svg"] = "image/svg+xml",
        ["png"] = "image/png",
        ["jpg"] = "image/jpeg",
        ["jpeg"] = "image/jpeg",
        ["gif"] = "image/gif",
        ["ico"] = "image/x-icon",
        ["woff"] = "font/woff",
        ["woff2"] = "font/woff2",
        ["ttf"] = "font/ttf",
        ["wasm"] = "application/wasm",
        ["txt"] = "text/plain",
        ["map"] = "application/json",
    };

    /// <summary>
    /// The Chromium version CEF was built with. The stand-in bundles no Chromium, so it names
    /// itself instead; callers use the value only to key per-version profile directories.
    /// </summary>
    public static string ChromeVersion => "0.0.0.0-standin";

    /// <summary>The extension is given without its dot, e.g. "js".</summary>
    public static string GetMimeType(string extension) =>
        extension != null && MimeTypes.TryGetValue(extension, out var mime) ? mime : null;
}
