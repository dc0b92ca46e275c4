using System;
using System.Diagnostics;
using System.Threading;

namespace Lornetec.Dms.NetDocuments;

/// <summary>
/// Polls a condition until it holds, for the client's asynchronous COM results.
/// </summary>
internal static class Waiter
{
    private const string DefaultTimeoutMessage = "Timeout exceeded.";
    private const int DefaultPollMilliseconds = 50;

    /// <summary>
    /// Returns once <paramref name="condition"/> is true, checking every <paramref name="pollMilliseconds"/>;
    /// throws <see cref="TimeoutException"/> with <paramref name="timeoutMessage"/> when it is still false after
    /// <paramref name="timeoutMilliseconds"/>.
    /// </summary>
    public static void For(Func<bool> condition, long timeoutMilliseconds, string timeoutMessage = DefaultTimeoutMessage,
        int pollMilliseconds = DefaultPollMilliseconds)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.ElapsedMilliseconds >= timeoutMilliseconds)
            {
                throw new TimeoutException(timeoutMessage);
            }

            Thread.Sleep(pollMilliseconds);
        }
    }
}
