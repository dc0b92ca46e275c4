namespace Lornetec.Utilities.NetStandard.Extensions;

public static class WaitHandleExtensions
{
    /// <summary>
    /// Waits for the handle without blocking a thread: the task completes with true when the
    /// handle is signalled, or with false when <paramref name="timeout"/> passes first.
    /// </summary>
    public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout)
    {
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        RegisteredWaitHandle registration = null;
        registration = ThreadPool.RegisterWaitForSingleObject(
            handle,
            (_, timedOut) =>
            {
                completion.TrySetResult(!timedOut);
            },
            null,
            timeout,
            executeOnlyOnce: true);
        completion.Task.ContinueWith(_ => registration.Unregister(null), TaskScheduler.Default);
        return completion.Task;
    }
}
