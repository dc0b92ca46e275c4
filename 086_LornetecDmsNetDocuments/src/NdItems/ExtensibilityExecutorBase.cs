/*
 * Wraps calls for derived executors. ExecuteMethod logs any exception and rethrows it, while
 * ExecuteExtensibilityMethod logs it and returns default instead.
 */
using log4net;
using System;

namespace Lornetec.Dms.NetDocuments.NdItems;

public abstract class ExtensibilityExecutorBase
{
    private static readonly ILog log = LogManager.GetLogger(typeof(ExtensibilityExecutorBase));

    protected virtual void ExecuteMethod(Action executeAction)
    {
        try
        {
            executeAction();
        }
        catch (Exception ex)
        {
            log.Error(ex);

            // A bare throw keeps the original stack trace.
            throw;
        }
    }

    protected virtual T ExecuteExtensibilityMethod<T>(Func<T> executeAction)
    {
        try
        {
            return executeAction();
        }
        catch (Exception ex)
        {
            log.Error(ex);
        }

        // Reached only after a logged failure.
        return default;
    }
}
