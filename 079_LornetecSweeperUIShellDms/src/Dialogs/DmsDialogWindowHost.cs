using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Lornetec.FileManager.Avalonia;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

/// <summary>
/// Runs a DMS dialog window from a synchronous caller. On the dispatcher thread a pushed
/// dispatcher frame keeps the message loop alive until the dialog's window closes; from any other
/// thread the window is created on the dispatcher and the caller waits for its result.
/// </summary>
internal static class DmsDialogWindowHost
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DmsDialogWindowHost));
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(5);
    /// <summary>
    /// This extra wait past the dialog's own timeout gives the window time to time out and report
    /// before the caller gives up.
    /// </summary>
    private static readonly TimeSpan DisposalSlack = TimeSpan.FromSeconds(30);

    /// <summary>
    /// <paramref name="createWindow"/> receives the timeout the dialog window should run with.
    /// </summary>
    public static IReadOnlyList<JObject> ShowDialog<TWindow>(
        string dialogName, Func<TimeSpan, TWindow> createWindow, TimeSpan? timeout = null)
        where TWindow : Window, IDmsDialogWindow
    {
        // A null timeout means five minutes.
        var effectiveTimeout = timeout ?? DefaultTimeout;

        if (!Dispatcher.UIThread.CheckAccess())
        {
            // Post, do not Invoke, so the dispatcher queue keeps running while the caller waits.
            var completion = new TaskCompletionSource<IReadOnlyList<JObject>>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    var window = CreateWindow(createWindow, effectiveTimeout);
                    // The result is forwarded off the dispatcher. A faulted Completion would throw
                    // here inside the continuation, and the caller then only returns through the
                    // wait timeout.
                    window.Completion.ContinueWith(t => completion.TrySetResult(t.Result), TaskScheduler.Default);
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to open the {dialogName} dialog window.", ex);
                    // A failure to open yields an empty result, the same as a cancel, so the
                    // caller is never left waiting the full timeout.
                    completion.TrySetResult(Array.Empty<JObject>());
                }
            });

            // This blocks the calling thread. It must not be the dispatcher thread, which was
            // checked above.
            if (completion.Task.Wait(effectiveTimeout + DisposalSlack))
                return completion.Task.Result;

            Log.Warn($"{dialogName} dialog did not complete within its timeout; treating as cancelled.");
            return Array.Empty<JObject>();
        }

        return ShowDialogOnDispatcher(dialogName, createWindow, effectiveTimeout);
    }

    private static IReadOnlyList<JObject> ShowDialogOnDispatcher<TWindow>(
        string dialogName, Func<TimeSpan, TWindow> createWindow, TimeSpan timeout)
        where TWindow : Window, IDmsDialogWindow
    {
        TWindow window;
        try
        {
            window = CreateWindow(createWindow, timeout);
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to open the {dialogName} dialog window.", ex);
            return Array.Empty<JObject>();
        }

        var frame = new DispatcherFrame();
        // The frame ends only when the window closes. The dialog's own timeout is expected to
        // close it.
        window.Closed += (_, _) => frame.Continue = false;
        Dispatcher.UIThread.PushFrame(frame);

        // A window closed before completing counts as cancelled, with an empty result.
        return window.Completion.IsCompleted ? window.Completion.Result : Array.Empty<JObject>();
    }

    /// <summary>
    /// Creates the window and shows it in front, both once and on the dispatcher thread: as a
    /// dialog of the APPLICATION's main window when it has a visible one, otherwise centred on
    /// the screen.
    /// </summary>
    private static TWindow CreateWindow<TWindow>(Func<TimeSpan, TWindow> createWindow, TimeSpan timeout)
        where TWindow : Window, IDmsDialogWindow
    {
        var window = createWindow(timeout);
        try
        {
            WindowSurfacing.ShowInFront(window, () =>
            {
                var mainWindow = ApplicationTopLevel();
                // ShowDialog is modal to the main window but returns immediately. Waiting is done
                // by the caller.
                if (mainWindow is not null) window.ShowDialog(mainWindow);
                else
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    window.Show();
                }
            });
        }
        catch
        {
            window.Dispose();
            throw;
        }

        return window;
    }

    /// <summary>
    /// The app's own main window, or null when there is no visible one to show in front of.
    /// </summary>
    private static Window? ApplicationTopLevel()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return null;

        var window = lifetime.MainWindow;
        return window is { IsVisible: true } ? window : null;
    }
}

/// <summary>
/// A dialog browser setup that applies nothing.
/// </summary>
internal sealed class NoOpDmsDialogBrowserSetup : IDmsDialogBrowserSetup
{
    public void Apply(WebViewControl.WebView webView, Window host)
    {
    }
}
