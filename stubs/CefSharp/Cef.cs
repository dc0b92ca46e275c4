// Stand-in for CefSharp.Cef (the CefSharp packages are not served). No Chromium runs here, so CEF is
// never initialised; the cookie manager has no store and nothing to flush.
namespace CefSharp;

public static class Cef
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
        ["webp"] = "image/webp",
        ["woff"] = "font/woff",
        ["woff2"] = "font/woff2",
        ["ttf"] = "font/ttf",
        ["txt"] = "text/plain",
        ["xml"] = "text/xml",
        ["pdf"] = "application/pdf",
        ["wasm"] = "application/wasm",
    };

    /// <summary>Null until Initialize runs; the stand-in's Initialize cannot start CEF and sets it to false.</summary>
    public static bool? IsInitialized { get; private set; }

    /// <summary>
    /// No Chromium runs in the stand-in, so CEF cannot start: returns false and leaves IsInitialized false.
    /// </summary>
    public static bool Initialize(CefSharp.WinForms.CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
    {
        IsInitialized = false;
        return false;
    }

    public static ICookieManager GetGlobalCookieManager(ICompletionCallback callback = null)
    {
        callback?.OnComplete();
        return new CookieManager();
    }

    /// <summary>Packs the four channels into a 32-bit ARGB colour, as cef_color_set_argb does.</summary>
    public static uint ColorSetARGB(uint a, uint r, uint g, uint b)
    {
        return (a << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>The mime type of a file extension (with or without the leading dot); empty when unknown.</summary>
    public static string GetMimeType(string extension)
    {
        if (string.IsNullOrEmpty(extension))
        {
            return string.Empty;
        }
        return MimeTypes.TryGetValue(extension.TrimStart('.'), out var mimeType) ? mimeType : string.Empty;
    }

    private sealed class CookieManager : ICookieManager
    {
        public Task<bool> FlushStoreAsync() => Task.FromResult(true);
    }
}

public interface ICompletionCallback
{
    void OnComplete();
}

public interface ICookieManager
{
    Task<bool> FlushStoreAsync();
}
