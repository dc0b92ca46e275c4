/*
 * An Avalonia application that owns the tray icons and the single shell window. Framework start-up
 * consumes the one-time startup sequence from ShellServices and runs its ready hook. It then posts
 * work to the UI thread that resolves the license off-thread, creates the window and runs the
 * post-window hook, in that order. Activation requests from tray handlers and lifetime activation
 * all go through ActivateMainWindow. Because requests can arrive before the window exists, they
 * and silent-start requests are remembered in static flags that CreateMainWindow applies. With
 * explicit shutdown mode, the process ends only through the tray Exit handler or a failed window
 * creation.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using log4net;
using Lornetec.Sweeper.UI.Shell;

namespace Lornetec.Sweeper.UI.Shell
{
    /// <summary>Main Avalonia application with tray icon and shell window.</summary>
    public class App : Application
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until CreateMainWindow assigns it, so every reader checks for null first.
        /// </summary>
        public static MainWindow MainShellWindow { get; private set; }

        // Set when an activation request arrives before the main window has been created; the
        // window is then activated as soon as it exists.
        private static bool _activationPending;
        /// <summary>
        /// Set by RequestSilentStart. CreateMainWindow reads it so that a silent request made
        /// before the window exists still keeps the new window hidden.
        /// </summary>
        private static bool _silentPending;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // The sequence is read and then cleared so that it is used only once. The local copy
            // is what flows on to ResolveLicenseThenShowWindow.
            var startup = ShellServices.Startup;
            ShellServices.Startup = null;

            try
            {
                // A failing ready hook is only logged, and initialisation carries on.
                startup?.SignalReady?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error("Pre-license startup work failed", ex);
            }

            // In profile editor mode the tray icons are hidden. The window is still created
            // through the normal path below.
            if (ShellBootstrap.AppMode == ShellAppMode.AdminProfileEditor)
            {
                HideTrayIcons();
            }

            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Keep the process alive while the window is hidden in the tray; the explicit tray "Exit"
                // item (OnTrayExit) is what really shuts the app down.
                desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                // Create the shell window only after Avalonia has an initialized platform window factory.
                Dispatcher.UIThread.Post(() => { _ = ResolveLicenseThenShowWindow(desktop, startup); });
            }

            // TryGetFeature yields null where the platform offers no activatable lifetime, so the
            // pattern match simply skips the subscription.
            if (TryGetFeature(typeof(IActivatableLifetime)) is IActivatableLifetime activatable)
            {
                activatable.Activated += OnLifetimeActivated;
            }

            base.OnFrameworkInitializationCompleted();
        }

        private static async System.Threading.Tasks.Task ResolveLicenseThenShowWindow(
            IClassicDesktopStyleApplicationLifetime desktop, ShellStartupSequence startup)
        {
            // The window is created only after the license bootstrap has returned.
            var resolveLicense = startup?.ResolveLicense;
            if (resolveLicense != null)
            {
                try
                {
                    // Running the license work on the thread pool keeps the UI thread responsive.
                    // Because the method was started from a UI-thread post, the await resumes on
                    // the UI thread's synchronisation context, which is where the window must be
                    // created.
                    await System.Threading.Tasks.Task.Run(resolveLicense);
                }
                catch (Exception ex)
                {
                    // A license failure does not stop window creation.
                    Log.Error("License bootstrap failed; license features will be unavailable", ex);
                }
            }

            try
            {
                CreateMainWindow(desktop);
            }
            catch (Exception ex)
            {
                Log.Fatal("Failed to create the main window", ex);
                // Under OnExplicitShutdown the process would otherwise stay alive with no window,
                // so it exits with code -1.
                desktop.Shutdown(-1);
                return;
            }

            try
            {
                startup?.AfterWindow?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error("Post-window startup work failed", ex);
            }
        }

        private static void CreateMainWindow(IClassicDesktopStyleApplicationLifetime desktop)
        {
            MainShellWindow = new MainWindow();
            // In silent mode the window is created but neither shown nor assigned as the desktop
            // MainWindow. It stays tray-only until ActivateMainWindow reveals it.
            if (ShellBootstrap.StartSilently || _silentPending)
            {
                Log.Info("Starting Lornetec Clean in silent mode (tray only).");
                MainShellWindow.ShowInTaskbar = false;
            }
            else
            {
                desktop.MainWindow = MainShellWindow;
                RevealWindow(MainShellWindow);
            }

            // An activation that came in before the window existed is replayed here. It brings the
            // window forward even after a silent start.
            if (!_activationPending)
            {
                return;
            }

            _activationPending = false;
            ActivateMainWindow();
        }

        private void HideTrayIcons()
        {
            try
            {
                // GetIcons may return null when no icons are registered. Any exception is only
                // logged, because hiding the icons is not essential.
                var icons = TrayIcon.GetIcons(this);
                if (icons == null)
                {
                    return;
                }

                foreach (var icon in icons)
                {
                    icon.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to hide the tray icon in profile editor mode", ex);
            }
        }

        private static void OnLifetimeActivated(object sender, ActivatedEventArgs e)
        {
            switch (e)
            {
                // Paths are queued before activation, so the queue already holds them when the
                // window comes forward.
                case FileActivatedEventArgs fileActivated:
                    // Hand the documents over first, then bring the existing window forward.
                    ShellBootstrap.EnqueueFiles(LocalPaths(fileActivated.Files));
                    ActivateMainWindow();
                    break;
                case ProtocolActivatedEventArgs protocolActivated:
                    // Hand the URI to the IPC delivery sink.
                    ShellBootstrap.DeliverIpcUri(protocolActivated.Uri.ToString());
                    break;
                default:
                    // Other activation kinds are ignored unless they are Background.
                    if (e.Kind == ActivationKind.Background)
                    {
                        ActivateMainWindow();
                    }

                    break;
            }
        }

        /// <summary>
        /// Items without a local path are logged and skipped. For example, two items where one has
        /// no path give a one-element array, and an empty list gives an empty array.
        /// </summary>
        private static string[] LocalPaths(IReadOnlyList<IStorageItem> items)
        {
            var paths = new List<string>(items.Count);
            foreach (var item in items)
            {
                var localPath = item.TryGetLocalPath();
                if (string.IsNullOrEmpty(localPath))
                {
                    Log.Warn("Ignoring activation item with no local path: " + item.Name);
                    continue;
                }

                paths.Add(localPath);
            }

            return paths.ToArray();
        }

        private void OnTrayIconClicked(object sender, EventArgs e)
        {
            ShowMainWindow();
        }

        private void OnTrayShow(object sender, EventArgs e)
        {
            ShowMainWindow();
        }

        // Bringing the window forward always leaves Settings.
        private static void ShowMainWindow()
        {
            ActivateMainWindow();
            MainShellWindow?.DismissSettings();
        }

        private void OnTraySettings(object sender, EventArgs e)
        {
            // Show the main window first, then open Settings on top of it.
            ActivateMainWindow();
            MainShellWindow?.ShowSettings();
        }

        private void OnTrayExit(object sender, EventArgs e)
        {
            // This explicit call is needed because the shutdown mode ignores window closing.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.Shutdown();
            }
        }

        /// <summary>
        /// A failing reveal hook is logged but does not stop the window from being shown.
        /// </summary>
        private static void RevealWindow(Window window)
        {
            try
            {
                ShellServices.BeforeWindowReveal?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Warn("Window reveal hook failed", ex);
            }

            window.Show();
        }

        // May be called from a background thread: marshal to the UI thread.
        public static void RequestSilentStart()
        {
            // The flag is written inside the post so that it changes on the UI thread, where
            // CreateMainWindow reads it. If the window is missing or already hidden, only the flag
            // has an effect.
            Dispatcher.UIThread.Post(() =>
            {
                _silentPending = true;
                var window = MainShellWindow;
                if (window == null || !window.IsVisible)
                {
                    return;
                }

                window.ShowInTaskbar = false;
                window.Hide();
            });
        }

        public static void ActivateMainWindow()
        {
            // With no window yet, the request is recorded in _activationPending and
            // CreateMainWindow replays it.
            var window = MainShellWindow;
            if (window == null)
            {
                _activationPending = true;
                return;
            }

            // A window hidden by silent start is put back in the taskbar and made the desktop
            // MainWindow, which a silent start had left unset.
            if (!window.IsVisible)
            {
                window.ShowInTaskbar = true;
                RevealWindow(window);

                if (Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    desktop.MainWindow = window;
                }
            }

            // A minimised window is restored before Activate so that it actually appears.
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            window.Activate();
            window.Focus();
        }
    }
}
