using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Lornetec.FileManager.Avalonia;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Avalonia.Dialogs;

/// <summary>
/// Hosts one of DMS's dialogs in an Avalonia window, shown modally over the app's main window, and waits for its answer.
/// <para>On the UI thread the wait is a pushed dispatcher frame that ends when the window closes; from any other thread the window is
/// opened on the UI thread and the caller waits, bounded by the dialog's timeout, for its completion.</para>
/// </summary>
internal static class DmsDialogWindowHost
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(DmsDialogWindowHost));

    private static readonly TimeSpan DefaultDialogTimeout = TimeSpan.FromMinutes(5);

    /// <summary>How much longer than the dialog's timeout a caller off the UI thread waits for the dialog to finish.</summary>
    private static readonly TimeSpan DialogClosedAfterTimeoutGrace = TimeSpan.FromSeconds(30);

    /// <summary>
    /// <inheritdoc cref="Show{TWindow}(string, Func{TimeSpan, TWindow}, TimeSpan?)"/>
    /// <para>Only the dialog's message payloads; see <see cref="Show{TWindow}(string, Func{TimeSpan, TWindow}, TimeSpan?)"/> for the
    /// version that also reports whether the dialog finished.</para>
    /// </summary>
    public static IReadOnlyList<JObject> ShowDialog<TWindow>(
        string dialogName, Func<TimeSpan, TWindow> createWindow, TimeSpan? timeout = null)
        where TWindow : Window, IDmsDialogWindow => Show(dialogName, createWindow, timeout).Messages;

    /// <summary>Shows the dialog produced by <paramref name="createWindow"/> and waits for it to complete.</summary>
    /// <typeparam name="TWindow">The dialog window type.</typeparam>
    /// <param name="dialogName">The dialog's name, used only in log messages.</param>
    /// <param name="createWindow">Builds the window, given the dialog's timeout.</param>
    /// <param name="timeout">The dialog's timeout. Defaults to five minutes.</param>
    /// <remarks>
    /// A window that cannot be opened, or a dialog that does not complete in time, is reported as
    /// <see cref="DmsDialogResult.Unanswered"/>: empty, with <see cref="DmsDialogResult.NotFinished"/> set.
    /// </remarks>
    public static DmsDialogResult Show<TWindow>(
        string dialogName, Func<TimeSpan, TWindow> createWindow, TimeSpan? timeout = null)
        where TWindow : Window, IDmsDialogWindow
    {
        var dialogTimeout = timeout ?? DefaultDialogTimeout;
        // Blocking the UI thread on the window's completion would deadlock. On the UI thread a
        // nested dispatcher frame is run instead.
        if (Dispatcher.UIThread.CheckAccess())
        {
            return RunModal(dialogName, createWindow, dialogTimeout);
        }

        var result = new TaskCompletionSource<DmsDialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                var window = StartWindow(createWindow, dialogTimeout);
                // A window closed without completing, or whose completion failed, reports Unanswered.
                void Settle() => result.TrySetResult(window.Completion.IsCompletedSuccessfully
                    ? new DmsDialogResult(window.Completion.Result, window.TimedOut)
                    : DmsDialogResult.Unanswered);
                window.Closed += (_, _) => Settle();
                // The completion result is set on the thread pool, so the waiting caller is released without
                // going through the UI thread.
                window.Completion.ContinueWith(completion =>
                {
                    if (completion.IsFaulted)
                    {
                        Logger.Error($"The {dialogName} dialog failed.", completion.Exception);
                    }

                    Settle();
                }, TaskScheduler.Default);
            }
            catch (Exception exception)
            {
                Logger.Error($"Failed to open the {dialogName} dialog window.", exception);
                result.TrySetResult(DmsDialogResult.Unanswered);
            }
        });

        // The wait bound is the dialog's timeout plus 30 seconds, e.g. 5m30s by default. Past that
        // the caller gets Unanswered, whatever the window is still doing.
        return result.Task.Wait(dialogTimeout + DialogClosedAfterTimeoutGrace)
            ? result.Task.Result
            : LogTimeoutWarning(dialogName);

        static DmsDialogResult LogTimeoutWarning(string dialogName)
        {
            Logger.Warn(dialogName + " dialog did not complete within its timeout; treating as cancelled.");
            return DmsDialogResult.Unanswered;
        }
    }

    /// <summary>Runs the dialog to completion on the UI thread, pushing a dispatcher frame until its window closes.</summary>
    private static DmsDialogResult RunModal<TWindow>(
        string dialogName, Func<TimeSpan, TWindow> createWindow, TimeSpan dialogTimeout)
        where TWindow : Window, IDmsDialogWindow
    {
        TWindow dialogWindow;
        try
        {
            dialogWindow = StartWindow(createWindow, dialogTimeout);
        }
        catch (Exception exception)
        {
            Logger.Error($"Failed to open the {dialogName} dialog window.", exception);
            return DmsDialogResult.Unanswered;
        }

        var frame = new DispatcherFrame();
        // The nested frame ends only when the window closes, not when it completes.
        dialogWindow.Closed += (_, _) => frame.Continue = false;
        Dispatcher.UIThread.PushFrame(frame);

        // A window closed without completing, for example by the user, reports Unanswered.
        // TimedOut becomes NotFinished.
        return dialogWindow.Completion.IsCompleted
            ? new DmsDialogResult(dialogWindow.Completion.Result, dialogWindow.TimedOut)
            : DmsDialogResult.Unanswered;
    }

    /// <summary>Runs <paramref name="createWindow"/> and shows the window in front, propagating any exception its delegate throws.</summary>
    /// <returns>The window that was shown.</returns>
    private static TWindow StartWindow<TWindow>(Func<TimeSpan, TWindow> createWindow, TimeSpan dialogTimeout)
        where TWindow : Window, IDmsDialogWindow
    {
        var dialogWindow = createWindow(dialogTimeout);
        try
        {
            WindowSurfacing.ShowInFront(dialogWindow, () =>
            {
                // Parent under the app's main window so the dialog is modal over it.
                if (ChoosePresenter() is { } owner)
                {
                    // The task ShowDialog returns is not awaited. Callers wait on Completion or
                    // the Closed event instead.
                    dialogWindow.ShowDialog(owner);
                }
                else
                {
                    // No visible main window to parent under, so show the dialog on its own in the middle of the screen.
                    dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dialogWindow.Show();
                }
            });
        }
        catch
        {
            // A window that could not be shown is disposed rather than left behind.
            dialogWindow.Dispose();
            // If createWindow itself throws, there is no window to dispose, and the exception
            // simply propagates.
            throw;
        }

        return dialogWindow;
    }

    /// <summary>The app's visible main window, or <see langword="null"/> when there is none to parent a dialog under.</summary>
    private static Window? ChoosePresenter() =>
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow is { IsVisible: true } main
            ? main
            : null;
}
