using Avalonia.Controls;
using log4net;
using Lornetec.CompareTool.ComparisonDisplay;
using ElraVan.Hosting.Avalonia;
using Lornetec.WebFrame;
using System.Windows.Forms;

namespace Lornetec.CompareTool.Shell.Content;

/// <summary>
/// Content adapter for an already-built <see cref="IWebFrame"/> — the hosted document
/// viewer or shared-session admission page. All ownership stays with the frame; closing
/// this tab disposes it (see <see cref="NativeTabContentBase.DisposeCore"/>).
/// </summary>
internal sealed class WebFrameTabContent(IWebFrame webFrame) : NativeTabContentBase(webFrame.DisplayName, Log)
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WebFrameTabContent));

    private readonly IWebFrame _webFrame = webFrame;

    /// <summary>Exposes the underlying frame so the application can wire its own subscriptions to it.</summary>
    public IWebFrame Frame => _webFrame;

    public override TabKind Kind => TabKind.WebFrame;

    public override string KindLabel => _webFrame.DisplayName;

    /// <summary>
    /// This reads the live host each time, so Form can be null if the frame's host has not built
    /// its form yet.
    /// </summary>
    public override System.Windows.Forms.Control? Form => _webFrame.Host.Form;

    public override IWebFrameHost? BrowserHost => _webFrame.Host;

    /// <summary>
    /// Unlike Settings, a web frame tab is single-use: closing it disposes the frame it wraps.
    /// </summary>
    public override bool DisposeOnClose => true;

    protected override NativeControlHost CreateHost()
    {
        // The name is put into the message so a missing form can be traced to the frame that
        // lacked it.
        return CefContentHost.Create(
            Name,
            Form ?? throw new InvalidOperationException(Name + ": WebFrameHost.Form is null"),
            LogInfo,
            LogError);
    }
}
