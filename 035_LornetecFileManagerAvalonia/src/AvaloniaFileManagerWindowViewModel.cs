/*
 * Backs the file manager window by connecting a web view to a hosted web frame. It routes messages
 * from the web app's transport to the launch callback and to window closing. When the app reports
 * an error, it offers the user a reload-or-close prompt. AttachWebView must run first, because it
 * creates the frame host and transport handler that the reload, dev-tools and transport paths use.
 * Close requests only raise CloseWindow on the UI thread, and the event's subscriber does the
 * closing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using log4net;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Lornetec.WebFrame.Avalonia;
using Lornetec.Dms.InputFile;
using WebViewControl;

namespace Lornetec.FileManager.Avalonia;

public sealed class AvaloniaFileManagerWindowViewModel : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AvaloniaFileManagerWindowViewModel));

        private readonly FileManagerWindowContext       Context;
        private readonly IFileManagerFileProvider       fileManagerFileProvider;
        private readonly FileManagerHostOptions         hostOptions;

        private AvaloniaWebFrameHost?            webFrameHost;
        private FileManagerTransportHandler?     transportHandler;

        private Window?         owner;
        /// <summary>
        /// Set only from outside; it is the parent of the error prompt. When it is null, an error
        /// closes the picker without asking the user.
        /// </summary>
        public Window? Owner
        {
            get => owner;
            set => owner = value;
        }

        /// <summary>
        /// Any Mode other than its default value titles the window Save, and the default value
        /// gives Select.
        /// </summary>
        public string WindowTitle => Context.FileManagerConfig.Mode != default ? "Save" : "Select";

        public AvaloniaFileManagerWindowViewModel(FileManagerWindowContext context,
                                                  IFileManagerFileProvider fileManagerFileProvider,
                                                  FileManagerHostOptions hostOptions)
        {
            Context = context;
            this.fileManagerFileProvider = fileManagerFileProvider;
            this.hostOptions = hostOptions;
        }


        /// <summary>
        /// Creates the frame host for the bundle at hostOptions.BundleAddress and passes the config
        /// as the mounted configuration. It then wires the transport handler's log, close, done and
        /// error callbacks to this view model.
        /// </summary>
        public void AttachWebView(WebView webView)
        {
            webFrameHost = new AvaloniaWebFrameHost(
                webView,
                hostOptions.BundleAddress,
                new AvaloniaWebFrameHostOptions
                {
                    LocalFilesRoot  = hostOptions.LocalFilesRoot,
                    CustomSchemeName = hostOptions.CustomSchemeName,
                    StagedAppName   = "FileManager",
                    MountConfig     = Context.FileManagerConfig
                });

            transportHandler = new(webFrameHost.Transport, fileManagerFileProvider);
            transportHandler.OnLogEvent = (message, logLevel) => Log.Info($"[FILE_MANAGER {logLevel}] {message}");
            transportHandler.OnClose = Close;
            // The callback runs before Close, so the caller's task completes with these files. The
            // empty list sent later, when the window closes, is then ignored by the launcher.
            transportHandler.OnDone = files =>
            {
                Context.OnDoneCallback(files);
                Close();
            };
            transportHandler.OnApplicationException = ShowError;
        }

        /// <summary>
        /// Posting to the UI thread lets transport callbacks call this from any thread.
        /// </summary>
        public void Close()
        {
            global::Avalonia.Threading.Dispatcher.UIThread.Post(() => CloseWindow?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Logs the error and, on the UI thread, asks the user to reload the picker or close it.
        /// </summary>
        private void ShowError(string message)
        {
            Log.Warn($"FileManager error screen shown: {message}");
            // The returned task is discarded, so ShowErrorDialogAndActAsync has to catch its own
            // failures. It closes the picker on any exception.
            global::Avalonia.Threading.Dispatcher.UIThread.Post(() => _ = ShowErrorDialogAndActAsync(message));
        }

        private async Task ShowErrorDialogAndActAsync(string message)
        {
            try
            {
                var owner = Owner;
                if (owner == null)
                {
                    // Fail safe: with no owner we can't show the prompt, so close quietly rather than
                    // leaving the user staring at a dead picker.
                    Log.Warn("No owner window for the error-recovery prompt; closing the picker");
                    CloseWindow?.Invoke(this, EventArgs.Empty);
                    return;
                }

                var reload = await ConfirmReloadDialog(
                    owner,
                    "Lornetec - SharePoint picker",
                    "The SharePoint picker hit an error and needs to reload.\n\n" +
                    "Reload to retry, or Close to dismiss the picker.\n\n" +
                    "Details: " + message);

                // Reload leaves the window open and reloads the web frame; any other answer closes
                // the picker.
                if (reload)
                {
                    Reload();
                }
                else
                {
                    CloseWindow?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error-recovery prompt failed; closing the picker", ex);
                CloseWindow?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler? CloseWindow;

        /// <summary>
        /// A confirmation with "Reload" / "Close" buttons, modal to the picker window. Returns
        /// true when the user chooses Reload.
        /// </summary>
        private static Task<bool> ConfirmReloadDialog(Window owner, string title, string message)
        {
            // IsDefault maps Enter to Reload, and IsCancel maps Escape to Close. Closing the
            // dialog from its title bar gives ShowDialog no result, so it yields false and the
            // picker closes.
            var reloadButton = new Button { Content = "Reload", IsDefault = true };
            var closeButton = new Button { Content = "Close", IsCancel = true };

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 8
            };
            buttons.Children.Add(reloadButton);
            buttons.Children.Add(closeButton);

            var content = new StackPanel { Margin = new Thickness(16), Spacing = 16 };
            content.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            content.Children.Add(buttons);

            // The width stays at 460 while the height grows to fit the wrapped message.
            var dialog = new Window
            {
                Title = title,
                Width = 460,
                SizeToContent = SizeToContent.Height,
                CanResize = false,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = content
            };

            reloadButton.Click += (_, _) => dialog.Close(true);
            closeButton.Click  += (_, _) => dialog.Close(false);

            return dialog.ShowDialog<bool>(owner);
        }

        public void ShowBrowserDevTools()
        {
            webFrameHost?.ShowDevTools();
        }

        public void Reload()
        {
            webFrameHost?.Reload();
        }

        /// <summary>
        /// Disposes the frame host before the context. A host that was never created, because
        /// AttachWebView was not called, is skipped.
        /// </summary>
        public void Dispose()
        {
            webFrameHost?.Dispose();

            Context.Dispose();
        }
    }
