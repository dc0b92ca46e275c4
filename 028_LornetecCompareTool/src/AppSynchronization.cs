/*
 * Coordinates instances of the app through two named kernel objects in the current session's Local
 * namespace: a mutex acquired with a timeout and released by disposal, and a manual-reset event
 * that signals readiness. Both names come from the ProductName app setting, with a fixed default
 * when that setting is missing.
 */
using System.Configuration;

using Lornetec.Utilities.NetFramework;

namespace Lornetec.CompareTool;

internal static class AppSynchronization
{
    private static readonly string ProductName =
        ConfigurationManager.AppSettings["ProductName"] ?? "LornetecCompareTool";

    private static readonly string SingleInstanceMutexName = $@"Local\{ProductName}.SingleInstanceMutex";
    private static readonly string AppReadyEventName       = $@"Local\{ProductName}.AppReady";

    private static MutexWrapper? _singleInstanceMutex;
    /// <summary>
    /// Created or opened during type initialization; because it is manual-reset, once set it stays
    /// signalled for every waiter.
    /// </summary>
    private static readonly EventWaitHandle AppReadyEvent = new(false, EventResetMode.ManualReset, AppReadyEventName);

    public static bool TryAcquireSingleInstanceMutex(TimeSpan timeOut)
    {
        // Keeps the wrapper in the static field that ReleaseSingleInstanceMutex disposes.
        return MutexWrapper.TryAcquire(SingleInstanceMutexName, timeOut, out _singleInstanceMutex);
    }

    public static void ReleaseSingleInstanceMutex()
    {
        _singleInstanceMutex?.Dispose();
    }

    public static WaitHandle AppReady => AppReadyEvent;

    public static void MarkAppAsReady()
    {
        AppReadyEvent.Set();
    }
}
