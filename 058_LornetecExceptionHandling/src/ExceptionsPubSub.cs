/*
 * Relays exception-handling requests from any code through the shared Instance to whichever
 * handlers subscribed. Events run synchronously on the caller's thread, and with no subscribers a
 * request does nothing.
 */
using System;

namespace Lornetec.ExceptionHandling;

public class ExceptionsPubSub
{
    public static ExceptionsPubSub Instance { get; } = new();

    public event EventHandler<ExceptionRequestedEventArgs> HandlingRequested;

    public event EventHandler<ExceptionRequestedEventArgs> HandlingAccessViolationRequested;

    public void RequestHandling(Exception e, LogLevel logLevel = LogLevel.Error)
    {
        HandlingRequested?.Invoke(this, new ExceptionRequestedEventArgs
        {
            Exception = e,
            LogLevel = logLevel,
        });
    }

    public void RequestHandlingAccessViolation(Exception e)
    {
        // No log level is set, so the args carry null.
        HandlingAccessViolationRequested?.Invoke(this, new ExceptionRequestedEventArgs
        {
            Exception = e,
        });
    }
}
