/*
 * Opens a file manager window on the Avalonia UI thread and turns the user's outcome into an
 * awaitable list of input files. LaunchAsync posts window creation to the dispatcher and awaits a
 * completion source that the window's done callback fills. Each shown window is tracked with its
 * callback in a shared dictionary. When a window closes, its callback receives an empty list,
 * which callers see as a cancellation. Clean closes every tracked window through that same path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

using Lornetec.Dms.InputFile;

using log4net;

namespace Lornetec.FileManager.Avalonia;

public class AvaloniaFileManagerWindowLauncher : IFileManagerWindowLauncher
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AvaloniaFileManagerWindowLauncher));

        private readonly IFileManagerFileProvider   fileManagerFileProvider;
        private readonly FileManagerHostOptions     hostOptions;

        /// <summary>
        /// Maps each open window to the done callback of its launch. An entry is added after the
        /// window is shown and removed when the window closes.
        /// </summary>
        private readonly ConcurrentDictionary<Window, Action<IEnumerable<IInputFile>>> CompletionCallbacks = new ();

        public AvaloniaFileManagerWindowLauncher(IFileManagerFileProvider      fileManagerFileProvider,
                                                 FileManagerHostOptions        hostOptions)
        {
            this.fileManagerFileProvider = fileManagerFileProvider;
            this.hostOptions             = hostOptions;
        }

        /// <summary>
        /// Can be called from any thread, because the window is built on the UI thread while this
        /// method only awaits. The task ends with the selected files, or with an empty list when
        /// the window is closed without a selection. It faults when creating the window throws.
        /// </summary>
        public async Task<IEnumerable<IInputFile>> LaunchAsync(IFileManagerConfig fileManagerConfig,
                                                               bool bringToFront = true)
        {
            var result = new TaskCompletionSource<IEnumerable<IInputFile>>();
            // Only the first notification completes the task. A later one is dropped, such as the
            // empty list sent when the window closes after files were already delivered, so
            // SetResult never runs twice.
            var onDoneCallbackCalled = false;
            void OnDoneCallback(IEnumerable<IInputFile> r)
            {
                if (onDoneCallbackCalled)
                {
                    // Notified multiple times
                    return;
                }
                onDoneCallbackCalled = true;
                result.SetResult(r);
            }

            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    CreateFileManagerWindow(fileManagerConfig, OnDoneCallback, bringToFront);
                }
                catch (Exception exception)
                {
                    Log.Error("Failed to launch FileManagerWindow: " + exception.Message, exception);
                    // Without this, a creation failure would leave the awaiting caller waiting
                    // forever.
                    result.TrySetException(exception);
                }
            });

            return await result.Task;
        }

        private FileManagerWindow CreateFileManagerWindow(IFileManagerConfig                  fileManagerConfig,
                                                          Action<IEnumerable<IInputFile>>     OnDoneCallback,
                                                          bool                                bringToFront)
        {
            var windowContext = new FileManagerWindowContext(fileManagerConfig, OnDoneCallback);
            var viewModel     = new AvaloniaFileManagerWindowViewModel(windowContext, fileManagerFileProvider, hostOptions);
            var fileManagerWindow = new FileManagerWindow(viewModel);

            Window ownerWindow = ResolveActiveApplicationWindow();
            // Both branches place the window the same way: owned by the visible main window when
            // there is one, otherwise centred on screen. bringToFront only wraps that step in
            // WindowSurfacing.ShowInFront.
            if (bringToFront)
            {
                WindowSurfacing.ShowInFront(fileManagerWindow, () =>
                {
                    if (ownerWindow != null)
                    {
                        fileManagerWindow.Show(ownerWindow);
                    }
                    else
                    {
                        fileManagerWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        fileManagerWindow.Show();
                    }
                });
            }
            else
            {
                if (ownerWindow != null)
                {
                    fileManagerWindow.Show(ownerWindow);
                }
                else
                {
                    fileManagerWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    fileManagerWindow.Show();
                }
            }

            Log.Debug($"FileManagerWindow shown. BringToFront={bringToFront}, HasOwner={ownerWindow != null}, ThreadId={Environment.CurrentManagedThreadId}");

            // Notify caller if user closes the window manually
            fileManagerWindow.Closed += OnWindowClosed;
            // This entry is what lets OnWindowClosed and Clean find this launch's callback.
            CompletionCallbacks[fileManagerWindow] = OnDoneCallback;

            return fileManagerWindow;
        }

        /// <summary>
        /// Owner for the transient FileManager window: the classic-desktop MainWindow when it is
        /// visible, else none.
        /// </summary>
        private static Window ResolveActiveApplicationWindow()
        {
            var lifetime = global::Avalonia.Application.Current?.ApplicationLifetime
                           as IClassicDesktopStyleApplicationLifetime;
            if (lifetime == null)
            {
                return null;
            }

            var main = lifetime.MainWindow;
            // A hidden main window is not used as owner, so the picker is centred on screen
            // instead.
            return main != null && main.IsVisible
                   ? main
                   : null;
        }

        /// <summary>
        /// Detaches itself from the window, then removes the window's entry and sends an empty
        /// list. Because TryRemove finds the entry only once, a second close notification for the
        /// same window does nothing.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            if (sender is not Window window)
            {
                return;
            }

            // Unsubscribe
            window.Closed -= OnWindowClosed;

            // Execute callback
            if (CompletionCallbacks.TryRemove(window, out var callback))
            {
                // No files provided = browsing cancelled
                callback?.Invoke(Enumerable.Empty<IInputFile>());
            }
        }

        /// <summary>
        /// Closing each window runs OnWindowClosed, so pending launches finish with an empty list
        /// unless they already had files. The keys are copied first because those handlers remove
        /// entries while the loop runs.
        /// </summary>
        public void Clean()
        {
            // Close windows

            foreach (var window in CompletionCallbacks.Keys.ToArray())
            {
                window.Close();
            }
        }
    }
