/*
 * Opens file manager windows on the WPF application dispatcher and turns each one's outcome into
 * an awaited list of input files. Each launch builds a child container scope holding a context
 * with the completion callback, the view model and the window. The window's scope and callback are
 * tracked in two dictionaries keyed by the window. When a window closes, it reports an empty
 * result, drops both entries and disposes its scope. Clean closes every tracked window, which runs
 * through that same path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Lornetec.Dms.InputFile;
using Lornetec.Ioc;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetFramework.WindowActivation;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.FileManager;

public class FileManagerWindowLauncher : IFileManagerWindowLauncher
{
    private static readonly ILog _logger = LogManager.GetLogger(typeof(FileManagerWindowLauncher));
    private readonly IDispatcherWrapper _dispatcherWrapper;
    /// <summary>
    /// Holds the child scope that resolved each window; the scope is disposed in CleanWindow.
    /// </summary>
    private readonly ConcurrentDictionary<Window, IocContainer> _launchedWindows;
    private readonly ConcurrentDictionary<Window, Action<IEnumerable<IInputFile>>> _completedCallbacks;

    private readonly IocContainer _container;

    public FileManagerWindowLauncher(IDispatcherWrapper dispatcherWrapper, IocContainer container)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _container = container;
        _launchedWindows = new ConcurrentDictionary<Window, IocContainer>();
        _completedCallbacks = new ConcurrentDictionary<Window, Action<IEnumerable<IInputFile>>>();
    }

    /// <summary>
    /// The task completes with the first result reported for this launch, or faults if building or
    /// showing the window throws.
    /// </summary>
    public async Task<IEnumerable<IInputFile>> LaunchAsync(IFileManagerConfig fileManagerConfig, bool bringToFront = true)
    {
        var completionSource = new TaskCompletionSource<IEnumerable<IInputFile>>();
        // Lets only the first result through. For example, the done path reports the chosen files
        // and then closes the window, whose Closed handler reports an empty list that is ignored
        // here.
        var isCompleted = false;

        void OnCompleted(IEnumerable<IInputFile> result)
        {
            if (isCompleted)
            {
                return;
            }

            isCompleted = true;
            completionSource.SetResult(result);
        }

        void Launch()
        {
            try
            {
                // The returned window is not needed here, because LaunchInternal already records
                // it for cleanup.
                _ = LaunchInternal(fileManagerConfig, OnCompleted, bringToFront);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to launch FileManagerWindow: {e.Message}", e);
                // Without this, a failed launch would leave the awaiting caller pending forever.
                completionSource.TrySetException(e);
            }
        }

        // Window creation is queued onto the application's UI dispatcher, so LaunchAsync can be
        // called from any thread without blocking it.
        Application.Current.Dispatcher.BeginInvoke(new Action(Launch));
        return await completionSource.Task;
    }

    private FileManagerWindow LaunchInternal(
        IFileManagerConfig config,
        Action<IEnumerable<IInputFile>> completedCallback,
        bool bringToFront)
    {
        var windowContext = new FileManagerWindowContext(config, completedCallback);

        // Single-instance registrations in the child scope let the view model and window share
        // this launch's context, separate from other launches.
        var windowContainer = _container
            .StartChildScope(builder =>
            {
                builder.RegisterInstance(windowContext).As<FileManagerWindowContext>().SingleInstance();
                builder.RegisterSingleton<FileManagerWindowViewModel>();
                builder.RegisterSingleton<FileManagerWindow>();
            });

        var fileManagerWindow = windowContainer.Resolve<FileManagerWindow>();

        if (bringToFront)
        {
            WindowSurfacing.ShowInFront(fileManagerWindow, fileManagerWindow.Show);

            // A second bring-to-front attempt is queued at ApplicationIdle, after the dispatcher
            // has finished its higher-priority work from showing the window.
            fileManagerWindow.Dispatcher.BeginInvoke(
                DispatcherPriority.ApplicationIdle,
                new Func<bool>(fileManagerWindow.BringToFrontNow));
        }
        else
        {
            fileManagerWindow.Show();
        }

        _logger.Debug($"FileManagerWindow shown. BringToFront={bringToFront}, ThreadId={Environment.CurrentManagedThreadId}");

        fileManagerWindow.Closed += WindowOnClosed;

        // Both entries are removed again in CleanWindow.
        _launchedWindows[fileManagerWindow] = windowContainer;
        _completedCallbacks[fileManagerWindow] = completedCallback;

        return fileManagerWindow;
    }

    private void WindowOnClosed(object? sender, EventArgs e)
    {
        var window = (FileManagerWindow)sender.AssertNotNull();

        // A user who closes the window without choosing gets an empty list, so the awaiting
        // LaunchAsync still completes.
        _completedCallbacks.TryGetValue(window, out var completedCallback);
        completedCallback?.Invoke(Enumerable.Empty<IInputFile>());

        // Cleanup is started and not awaited; any disposal failure is logged inside it.
        CleanWindow(window);
    }

    private async Task CleanWindow(FileManagerWindow window)
    {
        window.Closed -= WindowOnClosed;

        _launchedWindows.TryRemove(window, out var windowScope);
        _completedCallbacks.TryRemove(window, out _);
        // No scope means the window was already cleaned up or never tracked.
        if (windowScope == null)
        {
            return;
        }

        try
        {
            await windowScope.DisposeAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _logger.Warn($"FileManagerWindow scope DisposeAsync raised: {e.Message}", e);
        }
    }

    public void Clean()
    {
        // The keys are copied first, so the loop runs over a fixed set while each Close removes
        // its entry through WindowOnClosed.
        foreach (var window in _launchedWindows.Keys.ToArray())
        {
            window.Close();
        }
    }
}
