/*
 * Routes Microsoft.Extensions.Logging output into log4net. The provider creates an adapter for
 * each category, wrapping the log4net logger of that name. Each adapter maps levels onto log4net's
 * checks and methods and drops events by name. It formats a message only after both checks pass,
 * and scopes are not supported.
 */
using log4net;
using Microsoft.Extensions.Logging;

namespace Lornetec.CompareRunner;

internal sealed class Log4NetLoggerProvider: ILoggerProvider
{
    /// <summary>
    /// Matches EventId.Name with an ordinal, case-sensitive comparison, and a listed event is
    /// dropped at any level.
    /// </summary>
    private static readonly HashSet<string> SuppressedEventNames = new HashSet<string>(StringComparer.Ordinal)
    {
        "LogWarningSiloGcNotRunningWithServerGC",
        "LogWarningSiloGcMultiCoreSystem"
    };

    /// <summary>
    /// Each call wraps log4net's logger for that category name in a new adapter.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => new Log4NetLogger(LogManager.GetLogger(categoryName));

    /// <summary>
    /// There is nothing to release here, because log4net owns the loggers that the adapters wrap.
    /// </summary>
    public void Dispose()
    {
    }

    private sealed class Log4NetLogger: ILogger
    {
        private readonly ILog _logger;

        public Log4NetLogger(ILog logger)
        {
            _logger = logger;
        }

        /// <inheritdoc />
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel)
        {
            switch (logLevel)
            {
                // log4net has no Trace level, so Trace shares Debug's check, and None or any
                // unknown value reports disabled.
                case LogLevel.Debug or LogLevel.Trace:
                    return _logger.IsDebugEnabled;
                case LogLevel.Information:
                    return _logger.IsInfoEnabled;
                case LogLevel.Warning:
                    return _logger.IsWarnEnabled;
                case LogLevel.Error:
                    return _logger.IsErrorEnabled;
                case LogLevel.Critical:
                    return _logger.IsFatalEnabled;
                default:
                    return false;
            }
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state,
            Exception? exception, Func<TState, Exception?, string> formatter)
        {
            // The level is checked first so the formatter never runs for a message that would be
            // discarded.
            if (!IsEnabled(logLevel))
            {
                return;
            }

            // Events with no name are never suppressed.
            if (eventId.Name != null && SuppressedEventNames.Contains(eventId.Name))
            {
                return;
            }

            var message = formatter(state, exception);

            // Trace is written at Debug to match IsEnabled, and LogLevel.None never reaches this
            // switch because IsEnabled returned false for it.
            switch (logLevel)
            {
                case LogLevel.Debug:
                case LogLevel.Trace:
                    // The exception goes in log4net's separate parameter, so log4net receives it
                    // as an exception object rather than as part of the message text.
                    if (exception != null)
                    {
                        _logger.Debug(message, exception);
                    }
                    else
                    {
                        _logger.Debug(message);
                    }
                    break;
                case LogLevel.Information:
                    if (exception != null)
                    {
                        _logger.Info(message, exception);
                    }
                    else
                    {
                        _logger.Info(message);
                    }
                    break;
                case LogLevel.Warning:
                    if (exception != null)
                    {
                        _logger.Warn(message, exception);
                    }
                    else
                    {
                        _logger.Warn(message);
                    }
                    break;
                case LogLevel.Error:
                    if (exception != null)
                    {
                        _logger.Error(message, exception);
                    }
                    else
                    {
                        _logger.Error(message);
                    }
                    break;
                case LogLevel.Critical:
                    if (exception != null)
                    {
                        _logger.Fatal(message, exception);
                    }
                    else
                    {
                        _logger.Fatal(message);
                    }
                    break;
            }
        }
    }
}
