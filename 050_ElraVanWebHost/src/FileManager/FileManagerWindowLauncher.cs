/*
 * Opens file manager windows on the WPF application dispatcher and lets the caller await what the
 * user picked. Each window gets its own child IoC scope, holding its context, view model and
 * window as singletons. The launcher tracks each open window in two dictionaries keyed by the
 * window: one holds its scope, the other its done callback. When a window closes, its callback
 * gets an empty sequence and the scope is disposed; Clean closes every tracked window.
 */
using Autofac;
using ElraVan.WebHost.Configuration;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Ioc;
using log4net;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace ElraVan.WebHost.FileManager;

public class FileManagerWindowLauncher : IFileManagerWindowLauncher
{
    private static readonly ILog _log = LogManager.GetLogger(typeof(FileManagerWindowLauncher));


    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly ConcurrentDictionary<Window, IocContainer> _activeWindows;
    private readonly ConcurrentDictionary<Window, Action<IEnumerable<IInputFile>?>> _pendingCallbacks;
    private readonly IocContainer _container;

    public FileManagerWindowLauncher(IDispatcherWrapper dispatcherWrapper,
                                     IocContainer container)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _container = container;
        _activeWindows = new();
        _pendingCallbacks = new();
    }

    public async Task<IEnumerable<IInputFile>?> LaunchAsync(IFileManagerConfig fileManagerConfig,
                                                            bool bringToFront = true)
    {
        var tcs = new TaskCompletionSource<IEnumerable<IInputFile>?>();
        // A window can report twice: first through OnDone with files, then through its Closed
        // handler with an empty sequence. Only the first report counts, so a pick of 3 files stays
        // 3 files and is not replaced by the empty set.
        bool resultSet = false;

        void SetResult(IEnumerable<IInputFile>? result)
        {
            if (resultSet) return;
            resultSet = true;
            tcs.SetResult(result);
        }

        // The window must be built on the UI thread, so the launch is queued there. Any exception
        // thrown while building the window faults the returned task instead of being lost.
        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
        {
            try
            {
                LaunchOnCallerThread(fileManagerConfig, SetResult, bringToFront);
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to launch FileManagerWindow: {ex.Message}", ex);
                // TrySetException does not throw if a result has already been set.
                tcs.TrySetException(ex);
            }
        }));

        // Completes when the done callback first fires, or faults if the launch threw.
        return await tcs.Task;
    }

    private FileManagerWindow LaunchOnCallerThread(
        IFileManagerConfig fileManagerConfig,
        Action<IEnumerable<IInputFile>?> onDoneCallback,
        bool bringToFront)
    {
        var fileManagerWindowContext = new FileManagerWindowContext(fileManagerConfig, onDoneCallback);

        // The scope is kept in _activeWindows until the window closes, and is then disposed in
        // CleanupWindowAsync.
        var scope = _container.StartChildScope(builder =>
        {
            builder.RegisterInstance(fileManagerWindowContext)
                   .As<FileManagerWindowContext>()
                   .SingleInstance();

            builder.RegisterSingleton<FileManagerWindowViewModel>();
            builder.RegisterSingleton<FileManagerWindow>();
        });

        // Resolving the window also builds its view model, and with it the web frame host.
        var window = scope.Resolve<FileManagerWindow>();

        window.Show();
        _log.Debug($"FileManagerWindow shown. BringToFront={bringToFront}, ThreadId={Environment.CurrentManagedThreadId}");

        // Run BringToFront off the caller's synchronous Dispatcher frame so the caller can finish startup and flush any
        // deferred WebView2 renderer events before SetForegroundWindow fires. Otherwise WM_PARENTNOTIFY -> WM_KILLFOCUS ->
        // WebView2 renderer Page.Navigate trips CoreWebView2's "another Navigate before prior completed" check.
        if (bringToFront)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(200);
                    // Try the standard activate path a few times.
                    for (int attempt = 0; attempt < 3; attempt++)
                    {
                        // Invoke marshals the call onto the window's own thread. With the first
                        // delay and the pauses, the three calls run at about 200, 300 and 400 ms.
                        window.Dispatcher.Invoke(() => window.BringToFrontNow());
                        if (attempt < 2)
                        {
                            await Task.Delay(100);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is only logged, because nothing awaits this task.
                    _log.Error($"BringToFront task failed: {ex.Message}", ex);
                }
            });
        }

        window.Closed += this.WindowOnClosed;
        // Both entries are keyed by the window; WindowOnClosed and Clean find the window's scope
        // and callback through them.
        _activeWindows[window] = scope;
        _pendingCallbacks[window] = onDoneCallback;

        return window;
    }

    private void WindowOnClosed(object? sender, EventArgs e)
    {
        var window = (FileManagerWindow)sender.AssertNotNull();

        // The empty sequence resolves the caller when the window closed without a pick; if OnDone
        // already set a result, SetResult ignores it.
        if (_pendingCallbacks.TryGetValue(window, out var onDoneCallback))
        {
            onDoneCallback(Enumerable.Empty<IInputFile>());
        }

        // Not awaited: the entries are removed right away, and only the scope disposal continues
        // in the background.
        _ = this.CleanupWindowAsync(window);
    }

    private async Task CleanupWindowAsync(FileManagerWindow window)
    {
        window.Closed -= this.WindowOnClosed;

        // The scope can be missing if cleanup already ran for this window; it is then skipped.
        _activeWindows.TryRemove(window, out var scope);
        _pendingCallbacks.TryRemove(window, out _);

        if (scope != null)
        {
            try
            {
                // ConfigureAwait(false) lets the disposal finish off the UI thread. Errors are
                // logged as warnings rather than left unobserved.
                await scope.DisposeAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log.Warn($"FileManagerWindow scope DisposeAsync raised: {ex.Message}", ex);
            }
        }
    }

    public void Clean()
    {
        // A snapshot of the keys is taken, since each Close removes its window's entries through
        // WindowOnClosed. Callers still waiting then receive an empty sequence.
        foreach (Window window in _activeWindows.Keys.ToArray())
        {
            window.Close();
        }
    }
}
