/*
 * Runs an asynchronous operation and retries it only when it throws an OData error with HTTP
 * status 423 (Locked) or 409 (Conflict), waiting between attempts with a delay that doubles each
 * time; any other exception escapes at once.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Microsoft.Graph.Models.ODataErrors;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public static class RetryHelper
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static async Task<T> ExecuteWithRetryAsync<T>(Func<Task<T>> operation, int maxRetries = 3, int initialDelay = 1000)
        {
            int retryCount = 0;
            int delay = initialDelay;

            while (true)
            {
                try
                {
                    return await operation();
                }
                catch (ODataError ex) when (ex.ResponseStatusCode == 423 || ex.ResponseStatusCode == 409)
                {
                    // The counter is raised before the check, so maxRetries counts retries, not
                    // attempts: with the defaults of 3 and 1000, the operation runs up to four
                    // times, waiting 1000, 2000 and 4000 ms between them.
                    if (++retryCount > maxRetries)
                    {
                        Logger.Error("Maximum retry attempts reached for SharePoint operation", ex);
                        throw;
                    }

                    Logger.Warn($"SharePoint resource is locked (attempt {retryCount}/{maxRetries}), retrying after {delay}ms");
                    await Task.Delay(delay);
                    delay *= 2; // Exponential backoff
                }
            }
        }
    }
}
