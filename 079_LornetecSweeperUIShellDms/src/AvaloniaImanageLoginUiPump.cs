using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using Lornetec.Dms.Imanage.Auth;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// <see cref="IImanageLoginUiPump"/> that keeps the dispatcher pumping
/// while <paramref name="op"/>'s task is in flight.
///
/// Two regimes:
///
/// 1. Called from the UI dispatcher thread: push a nested
///    DispatcherFrame, schedule the task continuation to stop the
///    frame, and pump events until the task completes.
/// 2. Called from any other thread: plain
///    GetAwaiter().GetResult(). No dispatcher to pump.
///
/// There is no timeout; the frame ends when the task ends.
/// </summary>
internal sealed class AvaloniaImanageLoginUiPump : IImanageLoginUiPump
{
    public T Run<T>(Func<Task<T>> op)
    {
        var dispatcher = Dispatcher.UIThread;
        if (!dispatcher.CheckAccess())
            // No dispatcher on this thread to keep responsive.
            return op().GetAwaiter().GetResult();

        // Pump the dispatcher while the task is in flight so user
        // input still runs its handlers normally.
        var frame = new DispatcherFrame();
        // The task starts only after the frame exists. If it has already finished, the
        // continuation still posts the stop, so PushFrame returns.
        var task = op();

        // Continuation breaks out of the frame when the task
        // completes, so dispatcher can return.
        _ = task.ContinueWith(_ => dispatcher.Post(() => frame.Continue = false),
            TaskScheduler.Default);

        // Pump events until frame.Continue goes false.
        dispatcher.PushFrame(frame);

        // The task has completed by this point. GetResult rethrows the original exception instead
        // of an AggregateException.
        return task.GetAwaiter().GetResult();
    }
}
