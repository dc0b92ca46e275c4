extern alias activation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Autofac;
using activation::Lornetec.Licensing.Activation;
using Lornetec.Sweeper.Types;
using Lornetec.Sweeper.UI.Shell.Chrome;
using Lornetec.Sweeper.UI.Shell.Metadata;
using Lornetec.Sweeper.UI.Shell.Updater;
using Lornetec.Velopack;
using Lornetec.WebFrame.Abstractions;
using Lornetec.WebFrame.Avalonia;
using log4net;

namespace Lornetec.Sweeper.UI.Shell
{
    public partial class MainWindow : Window, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const string AdminEditorTitle = "Lornetec Clean — Profile Editor (Admin)";

        private AvaloniaWebFrameHost _host;
        private CleanMetadataApp _metadataApp;

        /// <summary>
        /// Thickness of the resize grip band (in DIPs).
        /// </summary>
        public const double ResizeGripThickness = 6.0;

        /// <summary>
        /// Outer margin applied to the <c>RootGrid</c> when the window
        /// is in the <c>Maximized</c> state.
        /// </summary>
        internal static Thickness MaximizedMargin { get; } = new Thickness(7);

        /// <summary>
        /// Resize-grip strip for the top and bottom edges of the overlay:
        /// horizontal margins so the vertical edge grips own the corner
        /// squares, dropping both thicknesses' worth of width at each end.
        /// </summary>
        public static Thickness HorizontalGripMargin { get; } = new Thickness(ResizeGripThickness, 0, ResizeGripThickness, 0);

        /// <summary>
        /// Resize-grip strip for the left and right edges of the overlay:
        /// vertical margins so the horizontal edge grips own the corner
        /// squares.
        /// </summary>
        public static Thickness VerticalGripMargin { get; } = new Thickness(0, ResizeGripThickness, 0, ResizeGripThickness);

        /// <summary>
        /// Margin applied to the web view in the Normal window state when the
        /// resize band is reserved: horizontal/bottom inset equal to
        /// <see cref="ResizeGripThickness"/> (top edge excluded).
        /// </summary>
        internal static Thickness ResizeBandMargin { get; } =
            new Thickness(ResizeGripThickness, 0, ResizeGripThickness, ResizeGripThickness);

        /// <summary>
        /// Resolves the host insets (and resize-grip overlay visibility) for
        /// the supplied <paramref name="state"/>. Pure — no allocations,
        /// reusing the pre-baked <see cref="Thickness"/> instances.
        /// </summary>
        internal static (Thickness RootInset, Thickness WebInset, bool ResizeOverlayVisible)? InsetsFor(
            WindowState state, bool reserveResizeBand)
            => state switch
            {
                WindowState.Normal => (default, reserveResizeBand ? ResizeBandMargin : default, true),
                WindowState.FullScreen => (default, default, false),
                WindowState.Maximized => (MaximizedMargin, default, false),
                _ => null
            };

        public MainWindow()
        {
            AvaloniaXamlLoader.Load(this);

            // Applies the insets for the initial state once; later changes arrive through
            // OnPropertyChanged and go through ApplyWindowStateChrome.
            ApplyInsets(WindowState);

            if (ShellBootstrap.AppMode == ShellAppMode.AdminProfileEditor)
            {
                Title = AdminEditorTitle;
            }

            Opened += OnOpened;
            // Tunnel routing with handledEventsToo lets the window see shortcut keys before the
            // embedded browser or child controls can mark them handled, so the shortcuts still
            // work while the web view has focus.
            AddHandler(KeyDownEvent, OnPreviewKeyDown, RoutingStrategies.Tunnel, handledEventsToo: true);

            // External drag-and-drop: dropped paths are forwarded to the metadata bundle.
            AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Tunnel, handledEventsToo: true);
            // Drag handlers also tunnel with handledEventsToo, so child controls cannot swallow an
            // external file drop before the window forwards it.
            AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Tunnel, handledEventsToo: true);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == WindowStateProperty)
            {
                // Every state change reapplies the margins; an unmapped state returns false and
                // leaves the current insets as they are.
                ApplyWindowStateChrome((WindowState)change.NewValue!);
            }
        }

        /// <summary>
        /// Pushes the <c>RootGrid</c> margin, the <c>WebView</c> margin and the
        /// resize-overlay visibility appropriate for the supplied window
        /// <paramref name="state"/>. Returns false for states without insets.
        /// </summary>
        private bool ApplyInsets(WindowState state)
        {
            // The resize band is reserved only on Windows; on other platforms the web view gets no
            // inset in the Normal state, although the grip overlay is still shown.
            var insets = InsetsFor(state, OperatingSystem.IsWindows());
            if (insets is not { } resolved)
            {
                return false;
            }

            var rootGrid = this.FindControl<Grid>("RootGrid");
            var webView = this.FindControl<WebViewControl.WebView>("WebView");
            var overlay = this.FindControl<Grid>("ResizeOverlay");

            if (rootGrid is not null)
            {
                rootGrid.Margin = resolved.RootInset;
            }

            if (webView is not null)
            {
                webView.Margin = resolved.WebInset;
            }

            if (overlay is not null)
            {
                overlay.IsVisible = resolved.ResizeOverlayVisible;
            }

            return true;
        }

        /// <summary>
        /// Reapplies window-state chrome and schedules the CEF host move
        /// notification so it runs after layout has settled.
        /// </summary>
        private void ApplyWindowStateChrome(WindowState state)
        {
            if (!ApplyInsets(state))
            {
                return;
            }

            // Background priority defers the host move notification until after the new margins
            // have gone through layout, so the browser sees the settled bounds rather than the old
            // ones.
            Dispatcher.UIThread.Post(
                () => _host?.NotifyHostMoved(),
                DispatcherPriority.Background);
        }

        /// <summary>
        /// Hands resize ownership to Avalonia's edge-drag handler when the
        /// left button is pressed on a grip. Ignored while maximized or
        /// fullscreen.
        /// </summary>
        private void BeginResize(WindowEdge edge, PointerPressedEventArgs e)
        {
            // Maximized and fullscreen windows are not edge-resizable; the overlay is hidden in
            // those states, and this guard also covers a press that arrives during a state change.
            switch (WindowState)
            {
                case WindowState.FullScreen:
                case WindowState.Maximized:
                    return;
                default:
                    // Only a left-button press starts a resize drag; other buttons on a grip are
                    // ignored.
                    if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                    {
                        BeginResizeDrag(edge, e);
                    }

                    break;
            }
        }

        private void OnResizeTop(object? sender, PointerPressedEventArgs e) => BeginResize(WindowEdge.North, e);
        private void OnResizeBottom(object? sender, PointerPressedEventArgs e) => BeginResize(WindowEdge.South, e);
        private void OnResizeLeft(object? sender, PointerPressedEventArgs e) => BeginResize(WindowEdge.West, e);
        private void OnResizeRight(object? sender, PointerPressedEventArgs e) => BeginResize(WindowEdge.East, e);
        private void OnResizeTopLeft(object? sender, PointerPressedEventArgs e) => BeginResize(WindowEdge.NorthWest, e);
        private void OnResizeTopRight(object? sender, PointerPressedEventArgs e) => BeginResize(WindowEdge.NorthEast, e);
        private void OnResizeBottomLeft(object? sender, PointerPressedEventArgs e) => BeginResize(WindowEdge.SouthWest, e);
        private void OnResizeBottomRight(object? sender, PointerPressedEventArgs e) => BeginResize(WindowEdge.SouthEast, e);

        /// <summary>
        /// External file drag accepted only when the payload carries files.
        /// </summary>
        private void OnDragOver(object? sender, DragEventArgs e)
        {
            // Copy is offered only for payloads that carry files, so the cursor shows no-drop for
            // text and other data.
            e.DragEffects = e.Data.Contains(DataFormats.Files) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Forwards dropped local files to the metadata app, if it is running
        /// and the payload includes file items.
        /// </summary>
        private void OnDrop(object? sender, DragEventArgs e)
        {
            // Marked handled up front, so the drop is consumed even when nothing is forwarded.
            e.Handled = true;

            if (_metadataApp == null)
            {
                return;
            }

            // GetFiles returns null when the payload has no file items, and the drop is then
            // ignored.
            var files = e.Data.GetFiles();
            if (files is null)
            {
                return;
            }

            var paths = new List<string>();
            foreach (var item in files)
            {
                // Only forward paths that resolve to a local path of an existing file.
                var path = item.TryGetLocalPath();
                // Storage items that have no local path, or that point to directories or missing
                // files, are skipped.
                if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
                {
                    continue;
                }

                paths.Add(path);
            }

            // When no valid paths remain, the metadata app is not called at all.
            if (paths.Count == 0)
            {
                return;
            }

            try
            {
                _metadataApp.PushFiles(paths);
            }
            catch (Exception ex)
            {
                // Forwarding errors are logged and not rethrown, because an exception here would
                // escape a drag-and-drop event handler.
                Log.Error("Failed to forward dropped files to bundle", ex);
            }
        }

        private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
        {
            // Dev tools need the exact Ctrl+Shift+Alt combination; any extra modifier stops it
            // from matching.
            if (e.Key == Key.F12 && e.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift | KeyModifiers.Alt))
            {
                _host?.ShowDevTools();
                e.Handled = true;
                return;
            }

            // The settings shortcut checks only that Control is held, so Ctrl+Shift+Comma and
            // similar combinations open settings too.
            if (e.Key == Key.OemComma
                && (e.KeyModifiers & KeyModifiers.Control) != 0)
            {
                ShowSettings();
                e.Handled = true;
            }
        }

        private void OnOpened(object? sender, EventArgs e)
        {
            // Unsubscribes first so the web frame host is built only once, even if Opened fires
            // again after the window is hidden and reshown.
            Opened -= OnOpened;

            try
            {
                var webView = this.FindControl<WebViewControl.WebView>("WebView")
                    ?? throw new InvalidOperationException("WebView control missing");

                _host = new AvaloniaWebFrameHost(
                    webView,
                    ShellBundleResources.ResolveBundleAddress(),
                    new AvaloniaWebFrameHostOptions
                    {
                        LocalFilesRoot = ShellBundleResources.LocalFilesRoot,
                        CustomSchemeName = "custom",
                        CustomMountFunction = "initializeMetadataApp",
                        DialogHandler = new CleanFileDialogHandler(),
                    });

                // Resolve DMS selector and channel manager from the Autofac scope.
                // Falls back to a no-op selector and no channel manager if DI wasn't wired.
                var scope = ShellServices.Container;
                // Falls back to a no-op selector when there is no container or no registration, so
                // the metadata app always gets a usable selector; the channel manager may stay
                // null.
                IDmsFileSelector dmsSelector = scope is not null && scope.TryResolve<IDmsFileSelector>(out var d)
                    ? d
                    : new NoOpDmsFileSelector();
                IChannelManager? channelManager = scope is not null && scope.TryResolve<IChannelManager>(out var ch)
                    ? ch
                    : null;
                var updater = ShellServices.Updater;
                _metadataApp = new CleanMetadataApp(
                    _host,
                    dmsSelector,
                    ShellBootstrap.AppMode,
                    updater,
                    channelManager);
            }
            catch (Exception ex)
            {
                // The web frame failed to come up. The window's WebView is still around
                // but blank; treat as a fatal startup failure.
                Log.Fatal("Failed to initialize WebFrame host", ex);
            }
        }

        public void ShowSettings() => _metadataApp?.NavigateToSettings();
        public void DismissSettings() => _metadataApp?.DismissSettings();

        public void ShowDevTools() => _host?.ShowDevTools();

        protected override void OnClosing(WindowClosingEventArgs e)
        {
            /* With explicit shutdown, the admin profile editor exits the app on
             * close; otherwise a user close only hides the window so the app
             * keeps running. */
            if (Application.Current?.ApplicationLifetime
                    is IClassicDesktopStyleApplicationLifetime
                        { ShutdownMode: Avalonia.Controls.ShutdownMode.OnExplicitShutdown } app)
            {
                if (ShellBootstrap.AppMode == ShellAppMode.AdminProfileEditor)
                {
                    // In admin editor mode the close ends the whole app; the close itself is not
                    // cancelled here.
                    app.Shutdown();
                    return;
                }

                // Only a user close of the window is turned into a hide; other close reasons, such
                // as an owner closing or an app shutdown, fall through and close normally.
                if (e.CloseReason == WindowCloseReason.WindowClosing)
                {
                    e.Cancel = true;
                    Hide();
                    return;
                }
            }
            // Reached when the lifetime is not classic desktop with explicit shutdown, or when the
            // close reason is not a user window close.
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Releases the web frame host when the window really closes; a window that was only
            // hidden keeps its host alive.
            Dispose();
            base.OnClosed(e);
        }

        public void Dispose()
        {
            try
            {
                // The metadata app is disposed before the host it was built on.
                _metadataApp?.Dispose();
                _host?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warn("Disposing WebFrame host failed", ex);
            }
            finally
            {
                // Fields are cleared even if a Dispose throws, so repeated Dispose calls and later
                // null-conditional calls become no-ops.
                _host = null;
                _metadataApp = null;
            }
            GC.SuppressFinalize(this);
        }
    }
}
