using System;
using Lornetec.WebFrame.Avalonia.BrowserHandlers;
using Xilium.CefGlue.Common.Handlers;

namespace Lornetec.WebFrame.Avalonia
{
    /// <summary>
    /// Configuration for an <see cref="AvaloniaWebFrameHost"/>. All properties are optional;
    /// hosts that don't need devtools shortcuts, custom dialog behaviour, or an in-process
    /// served bundle can construct one with no fields set.
    /// </summary>
    public sealed class AvaloniaWebFrameHostOptions
    {
        /// <summary>Toggles developer tools for the bundle's WebView.</summary>
        public Action? ToggleDevtools { get; set; }

        /// <summary>Optional keyboard hook fed to the default <see cref="DefaultKeyboardHandler"/>.</summary>
        public KeyHandler? OnKeyUp { get; set; }

        /// <summary>Custom <see cref="DialogHandler"/> (file open/save, etc.). Null uses CEF defaults.</summary>
        public DialogHandler? DialogHandler { get; set; }

        /// <summary>
        /// When set, the host wires WebView's built-in <c>BeforeResourceLoad</c> to serve
        /// files for the configured scheme directly from this root, bypassing CEF's
        /// per-request handler invocation overhead. Pair with
        /// <see cref="CustomSchemeRegistration.Register(string[])"/> and
        /// <c>WebView.CefCustomScheme</c>.
        /// </summary>
        public string? LocalFilesRoot { get; set; }

        /// <summary>Scheme name to match against in <c>BeforeResourceLoad</c>. Null matches every scheme.</summary>
        public string? CustomSchemeName { get; set; }

        /// <summary>
        /// Name of a function exposed on the bundle's global (e.g.
        /// <c>toBundle.mount</c>) that the host calls once the main frame's JS context is created.
        /// </summary>
        public string? CustomMountFunction { get; set; }

        /// <summary>
        /// Bundle name for the staged-app shape (i.e. <c>BundledApp.stage(&lt;name&gt;).mount(...)</c>).
        /// Overrides <see cref="CustomMountFunction"/> when set; the host emits a script that
        /// calls <c>window.bundledAppManager.stage(name)</c> then <c>window.toBundle.mount(config)</c>.
        /// </summary>
        public string? StagedAppName { get; set; }

        /// <summary>Config object passed to <c>toBundle.mount</c>. Stringified via <c>BundleUtils.Stringify</c>; null passes no argument.</summary>
        public object? MountConfig { get; set; }

        /// <summary>When true (default), installs <see cref="DefaultDragHandler"/>; pass false to keep CEF's drag handler when the host plugs in its own.</summary>
        public bool InstallDefaultDragHandler { get; set; } = true;
    }
}
