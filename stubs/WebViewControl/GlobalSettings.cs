// Stand-in for WebViewControl.GlobalSettings (the WebViewControl-Avalonia package is not served):
// the process-wide browser settings the hosts set before the browser starts. The stand-in keeps
// what is set (it starts no browser).
using System.Collections.Generic;
using System.Drawing;

namespace WebViewControl;

public partial class WebView
{
    /// <summary>Settings read once, when the browser starts.</summary>
    public static GlobalSettings Settings { get; } = new GlobalSettings();
}

public class GlobalSettings
{
    private readonly Dictionary<string, string> commandLineSwitches = new Dictionary<string, string>();

    public Color BackgroundColor { get; set; } = Color.White;

    public string CachePath { get; set; }

    public bool PersistCache { get; set; }

    public IReadOnlyDictionary<string, string> CommandLineSwitches => commandLineSwitches;

    public void AddCommandLineSwitch(string key, string value)
    {
        commandLineSwitches[key] = value;
    }
}
