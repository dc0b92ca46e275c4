using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using Lornetec.Sweeper.UI.Ipc;

namespace Lornetec.Sweeper.UI.Shell.Windows.Ipc;

/// <summary>
/// The HttpListener host's dispatch to the Avalonia UI thread: synchronous when already on it,
/// posted otherwise.
/// </summary>
internal sealed class AvaloniaUiDispatcher : IUiDispatcher
{
    public Task<T> InvokeAsync<T>(Func<T> work)
    {
        // On the UI thread the work runs inline, and an exception is thrown to the caller rather
        // than returned as a faulted task.
        if (Dispatcher.UIThread.CheckAccess())
            return Task.FromResult(work());

        // RunContinuationsAsynchronously keeps awaiting code from running on the UI thread inside
        // SetResult.
        var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                completion.SetResult(work());
            }
            catch (Exception exception)
            {
                // Exceptions are moved into the task so the awaiting caller sees them instead of
                // the dispatcher.
                completion.SetException(exception);
            }
        });

        return completion.Task;
    }
}
