using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Lornetec.CompareTool.Shell;
using log4net;

namespace Lornetec.CompareTool.Splash
{
    /// <summary>
    /// The startup splash: a small borderless window on its own UI thread, so it keeps drawing while the
    /// main thread starts the app. It is centred on the screen the <see cref="ShellTarget"/> names.
    /// </summary>
    public sealed class StartupSplash : IStartupSplash
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(StartupSplash));

        private const double SplashWidth = 360;
        private const double SplashHeight = 110;

        /// <summary>A splash that shows nothing; used when no splash was asked for.</summary>
        public static IStartupSplash None { get; } = new NoStartupSplash();

        private readonly Dispatcher _dispatcher;
        private readonly Window _window;
        private readonly TextBlock _status;
        private readonly TextBlock _version;
        private int _closed;

        private StartupSplash(ShellTarget target)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            // The texts stay empty until ShowLive: the culture is not set yet when the splash first shows.
            _status = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(16, 24, 16, 4),
            };
            _version = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Opacity = 0.7,
            };
            var content = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            content.Children.Add(_status);
            content.Children.Add(_version);
            _window = new Window
            {
                Width = SplashWidth,
                Height = SplashHeight,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Content = content,
            };
            _window.SourceInitialized += (_, _) => PlaceOn(target);
            _window.Show();
        }

        /// <summary>
        /// Shows the splash on a new UI thread and returns once it is on screen; null when the splash could
        /// not be created (startup goes on without it).
        /// </summary>
        public static StartupSplash? Show(ShellTarget target)
        {
            StartupSplash? splash = null;
            using var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try
                {
                    splash = new StartupSplash(target);
                }
                catch (Exception ex)
                {
                    Log.Warn("Could not show the startup splash.", ex);
                }
                finally
                {
                    ready.Set();
                }

                if (splash != null)
                {
                    Dispatcher.Run();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Name = "StartupSplash";
            thread.Start();
            ready.Wait();
            return splash;
        }

        /// <summary>
        /// Fills in the status and version texts once the culture and version are known.
        /// </summary>
        public void ShowLive(string status, string version)
        {
            if (Volatile.Read(ref _closed) != 0)
            {
                return;
            }

            _dispatcher.BeginInvoke(() =>
            {
                _status.Text = status;
                _version.Text = version;
            });
        }

        /// <inheritdoc />
        public bool TrySetStatus(string status)
        {
            if (Volatile.Read(ref _closed) != 0)
            {
                return false;
            }

            _dispatcher.BeginInvoke(() => _status.Text = status);
            return true;
        }

        /// <inheritdoc />
        public void Close(string reason)
        {
            // Only the first close counts; later ones (timeout after the UI showed, a crash) do nothing.
            if (Interlocked.Exchange(ref _closed, 1) != 0)
            {
                return;
            }

            Log.Info($"Closing the startup splash: {reason}");
            _dispatcher.BeginInvoke(() =>
            {
                _window.Close();
                _dispatcher.InvokeShutdown();
            });
        }

        // The screen's working area is in physical pixels; the window is placed in device-independent units.
        private void PlaceOn(ShellTarget target)
        {
            var screen = target.Screen == ShellScreen.Cursor
                ? System.Windows.Forms.Screen.FromPoint(target.Cursor)
                : System.Windows.Forms.Screen.PrimaryScreen;
            if (screen == null)
            {
                return;
            }

            var area = screen.WorkingArea;
            var dpi = VisualTreeHelper.GetDpi(_window);
            _window.Left = (area.Left + (area.Width - SplashWidth * dpi.DpiScaleX) / 2) / dpi.DpiScaleX;
            _window.Top = (area.Top + (area.Height - SplashHeight * dpi.DpiScaleY) / 2) / dpi.DpiScaleY;
        }

        private sealed class NoStartupSplash : IStartupSplash
        {
            public bool TrySetStatus(string status) => false;

            public void Close(string reason)
            {
            }
        }
    }
}
