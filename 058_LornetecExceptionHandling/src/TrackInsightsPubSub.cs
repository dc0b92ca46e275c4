/*
 * Relays, through the shared Instance, logging requests carrying a LoggingDto and system-info
 * refresh requests to subscribers synchronously on the caller's thread. With no subscribers,
 * either call does nothing.
 */
using System;

namespace Lornetec.ExceptionHandling
{
    public class TrackInsightsPubSub
    {
        public static TrackInsightsPubSub Instance { get; } = new();

        public event EventHandler<LoggingRequestedEventArgs> LoggingHandlingRequested;

        public event EventHandler RefreshSystemInfoRequested;

        public void TrackCustomRequest(LoggingDto loggingDto)
        {
            LoggingHandlingRequested?.Invoke(this, new LoggingRequestedEventArgs(loggingDto));
        }

        public void RefreshSystemInfo()
        {
            RefreshSystemInfoRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
