/*
 * Forwards Velopack log calls to one log4net logger, mapping each Velopack level to a log4net
 * level.
 */
using log4net;
using Velopack.Logging;

namespace Lornetec.Velopack;

public class Log4NetLoggerWrapper : IVelopackLogger
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(Log4NetLoggerWrapper));

    public void Log(VelopackLogLevel logLevel, string message, Exception exception)
    {
        // Only calls with neither text nor an exception are dropped, so a call carrying just an
        // exception is still logged.
        if (string.IsNullOrEmpty(message) && exception == null) return;

        switch (logLevel)
        {
            // Trace is folded into Debug along with Debug itself.
            case VelopackLogLevel.Trace:
            case VelopackLogLevel.Debug:
                Logger.Debug(message, exception);
                break;
            case VelopackLogLevel.Information:
                Logger.Info(message, exception);
                break;
            case VelopackLogLevel.Warning:
                Logger.Warn(message, exception);
                break;
            case VelopackLogLevel.Error:
                Logger.Error(message, exception);
                break;
            case VelopackLogLevel.Critical:
                Logger.Fatal(message, exception);
                break;
            // Any level not listed above is logged at Debug rather than dropped.
            default:
                Logger.Debug(message, exception);
                break;
        }
    }
}
