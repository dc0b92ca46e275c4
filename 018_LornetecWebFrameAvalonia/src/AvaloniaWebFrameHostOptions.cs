using System;
using Lornetec.WebFrame.Avalonia.BrowserHandlers;
using Newtonsoft.Json;
using Xilium.CefGlue.Common.Handlers;

namespace Lornetec.WebFrame.Avalonia;

/// <summary>
/// Settings read by AvaloniaWebFrameHost; every one is optional. LocalFilesRoot, CustomSchemeName
/// and ServeFirst are read on each request, and the mount settings on each main-frame JavaScript
/// context, so later changes take effect. The resource hook itself, though, is attached only if
/// LocalFilesRoot was set when the host was constructed. Handlers are installed once and never
/// replaced afterwards.
/// </summary>
public sealed class AvaloniaWebFrameHostOptions
{
    /// <summary>
    /// Action the embedding app runs to toggle its developer tools.
    /// </summary>
    public Action? ToggleDevtools { get; set; }

    /// <summary>
    /// Called on key-up inside the WebView. Return true to consume the key.
    /// </summary>
    public KeyHandler? OnKeyUp { get; set; }

    /// <summary>
    /// Optional custom dialog handler, installed on the underlying browser once it exists.
    /// </summary>
    public DialogHandler? DialogHandler { get; set; }

    /// <summary>
    /// Optional custom drag handler, installed on the underlying browser once it exists.
    /// </summary>
    public DragHandler? DragHandler { get; set; }

    /// <summary>
    /// Optional custom <see cref="LifeSpanHandler"/>, installed on the underlying browser
    /// once it exists; lets the embedding app decide what happens to popups.
    /// </summary>
    public LifeSpanHandler? LifeSpanHandler { get; set; }

    /// <summary>
    /// Directory on disk to serve files from when a request matches a path under it.
    ///
    /// When set, the host installs a <c>BeforeResourceLoad</c> handler that serves
    /// requests whose path falls under this root. If <see cref="CustomSchemeName"/>
    /// is also set, only requests on that scheme are served.
    /// </summary>
    public string? LocalFilesRoot { get; set; }

    /// <summary>
    /// How incoming date strings are parsed by the transport. Defaults to
    /// <see cref="DateParseHandling.DateTime"/>.
    /// </summary>
    public DateParseHandling IncomingDates { get; set; } = DateParseHandling.DateTime;

    /// <summary>
    /// Custom URL scheme the bundle is served on. Used together with
    /// <see cref="LocalFilesRoot"/> to limit the BeforeResourceLoad interception
    /// to that scheme; everything else falls through to the library.
    /// </summary>
    public string? CustomSchemeName { get; set; }

    /// <summary>
    /// Optional pre-filter consulted ahead of <see cref="LocalFilesRoot"/>'s serving.
    /// Returning true marks the request handled, skipping the file resolver.
    /// </summary>
    public Func<WebViewControl.ResourceHandler, bool>? ServeFirst { get; set; }

    /// <summary>
    /// Optional global function name to invoke once the JS context exists, to mount
    /// a JS-side runtime (React, etc).
    /// </summary>
    public string? CustomMountFunction { get; set; }

    /// <summary>
    /// When set, the host stages this named app via the JS-side
    /// <c>bundledAppManager.stage</c> + <c>toBundle.mount</c> pair instead of
    /// calling a flat global like <see cref="CustomMountFunction"/>.
    /// </summary>
    public string? StagedAppName { get; set; }

    /// <summary>
    /// Props passed to <c>toBundle.mount(config)</c> in the staged path.
    /// </summary>
    public object? MountConfig { get; set; }
}
