/*
 * Blocking poll helper. Waiter.For re-runs a condition on the calling thread every retryRateDelay
 * milliseconds. It throws TimeoutException once the time since the first check reaches the limit.
 * TimeConstants holds the shared millisecond limits.
 */
namespace Lornetec.Dms.NetDocuments.NdItems;

internal class TimeConstants
{
    public const int MAX_WAIT_TIME = 60000; //60 seconds
    public const long DIALOG_WAIT_TIME = 3600000; //1h 
    public const int IMPORT_RESULTS_GRACE_TIME = 5000; //5 seconds
}

public static class Waiter
{
    public static void For(Func<bool> condition, long timeoutMilliSeconds = TimeConstants.MAX_WAIT_TIME, string exceptionMessage = "Timeout exceeded.", int retryRateDelay = 50)
    {
        var timeStart = DateTime.Now;
        while (!condition())
        {
            // The limit is checked only after the condition fails, so a condition that is true at
            // once returns even with a timeout of 0. With the defaults of 60000 ms and 50 ms, it
            // polls about 1200 times.
            if ((DateTime.Now - timeStart).TotalMilliseconds >= timeoutMilliSeconds)
            {
                throw new TimeoutException(exceptionMessage);
            }

            System.Threading.Thread.Sleep(retryRateDelay);
        }
    }
}
