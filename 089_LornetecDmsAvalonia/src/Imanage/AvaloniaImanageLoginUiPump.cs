using System.Threading.Tasks;
using Avalonia.Threading;
using Lornetec.Dms.Imanage.Auth;

namespace Lornetec.Dms.Avalonia.Imanage;

/// <summary>
/// Blocks on an operation that marshals onto the <see cref="Dispatcher.UIThread"/>. From the
/// Avalonia UI thread it pushes a nested dispatcher frame so the UI loop keeps pumping while the
/// caller waits — no deadlock, and the embedded iManage login window stays responsive. From a
/// non-UI thread it falls back to a plain blocking wait.
/// </summary>
internal sealed class AvaloniaImanageLoginUiPump : IImanageLoginUiPump
{
    public T Run<T>(System.Func<Task<T>> op)
    {
        Dispatcher dispatcher = Dispatcher.UIThread;
        if (!dispatcher.CheckAccess())
        {
            return op().GetAwaiter().GetResult();
        }

        var frame = new DispatcherFrame();
        Task<T> task = op();
        // The frame exit is posted from a pool thread. If the task has already finished, the
        // posted exit runs as soon as the frame starts pumping.
        task.ContinueWith(_ => dispatcher.Post(() => frame.Continue = false, DispatcherPriority.Normal),
            TaskScheduler.Default);
        dispatcher.PushFrame(frame);
        // Rethrows the task's own exception rather than an AggregateException.
        return task.GetAwaiter().GetResult();
    }
}
