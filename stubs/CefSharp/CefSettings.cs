// Stand-in for CefSharp's start-up settings (the CefSharp packages are not served): the values a host
// hands to Cef.Initialize. No Chromium runs here, so nothing reads them.
namespace CefSharp
{
    /// <summary>Process-wide CefSharp options.</summary>
    public static class CefSharpSettings
    {
        public static bool ShutdownOnExit { get; set; } = true;
    }

    /// <summary>Handler for browser-process callbacks, passed to Cef.Initialize.</summary>
    public interface IBrowserProcessHandler
    {
    }
}

namespace CefSharp.WinForms
{
    /// <summary>The settings Cef.Initialize starts CEF with.</summary>
    public class CefSettings
    {
        private readonly List<CefCustomScheme> _customSchemes = new();

        public uint BackgroundColor { get; set; }

        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

        public string CachePath { get; set; }

        public string BrowserSubprocessPath { get; set; }

        public int RemoteDebuggingPort { get; set; }

        public LogSeverity LogSeverity { get; set; }

        public string LogFile { get; set; }

        public IReadOnlyList<CefCustomScheme> CefCustomSchemes => _customSchemes;

        public void RegisterScheme(CefCustomScheme scheme)
        {
            _customSchemes.Add(scheme);
        }

        /// <summary>Adds the command-line switches CefSharp sets for off-screen rendering performance.</summary>
        public void SetOffScreenRenderingBestPerformanceArgs()
        {
            CefCommandLineArgs["disable-gpu-compositing"] = "1";
            CefCommandLineArgs["enable-begin-frame-scheduling"] = "1";
        }
    }
}
