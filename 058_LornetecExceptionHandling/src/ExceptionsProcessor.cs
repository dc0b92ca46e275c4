/*
 * Filters unhandled exceptions before ExceptionsSender uploads them. Each call logs the exception
 * and drops an object already seen. It then drops text sent within the past hour unless it is the
 * manual trigger, and sends only under the AlwaysSend behaviour. Access violations skip these
 * filters: one send is tried on another thread, then the process ends.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;

namespace Lornetec.ExceptionHandling
{
    public class ExceptionsProcessor
    {
        private readonly ExceptionsSender _exceptionsSender;
        private readonly Func<SendExceptionSetting.SendExceptionBehaviour> _sendBehaviour;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExceptionsProcessor));

        /// <summary>
        /// Marks processed exception objects without keeping them alive; an entry vanishes when its
        /// exception is collected.
        /// </summary>
        private readonly ConditionalWeakTable<Exception, object>
            _exceptionSendBehaviour = new();

        /// <summary>
        /// Holds the last UTC send time for each full ToString text, guarded by its own lock.
        /// </summary>
        private readonly Dictionary<string, DateTime> _exceptionIdAndSendTime = new();

        public ExceptionsProcessor(ExceptionsSender exceptionsSender, Func<SendExceptionSetting.SendExceptionBehaviour> sendBehaviour)
        {
            _exceptionsSender = exceptionsSender;
            _sendBehaviour = sendBehaviour;
        }

        public void ProcessException(Exception exception, LogLevel? logLevel)
        {
            ProcessException(exception, false, logLevel ?? LogLevel.Error);
        }

        private void ProcessException(
            Exception exception,
            bool minorSeverity = false,
            LogLevel logLevel = LogLevel.Error,
            Dictionary<string, string> extra = null)
        {
            try
            {
                Log.Error("Unhandled exception", exception);

                // The same object reported twice is dropped here, after it has been logged again.
                if (_exceptionSendBehaviour.TryGetValue(exception, out _))
                {
                    return;
                }

                _exceptionSendBehaviour.Add(exception, null);

                lock (_exceptionIdAndSendTime)
                {
                    _exceptionIdAndSendTime.TryGetValue(exception.ToString(), out DateTime lastOccurredAt);
                    // Matches only a plain System.Exception with exactly this message and no stack
                    // trace; such an exception bypasses the one-hour window.
                    var triggered = exception.ToString() == new System.Exception("Triggered manually.").ToString();

                    // Example: text sent 30 minutes ago is dropped, and text sent 65 minutes ago
                    // is sent again; any behaviour other than AlwaysSend drops everything.
                    if ((!triggered && lastOccurredAt != default &&
                        DateTime.UtcNow - lastOccurredAt < new TimeSpan(1, 0, 0))
                        || _sendBehaviour() != SendExceptionSetting.SendExceptionBehaviour.AlwaysSend)
                    {
                        return;
                    }

                    _exceptionsSender.SendException(exception, minorSeverity, logLevel, extra);
                    // Recorded only after the send returns, so a send that throws does not start
                    // the one-hour window.
                    _exceptionIdAndSendTime[exception.ToString()] = DateTime.UtcNow;
                }
            }
            catch (Exception saveException)
            {
                // We cannot handle or alert anyone in any special way
                Log.Error("Unhandled exception encountered in exception handling.", saveException);
            }
        }

        public void ProcessAccessViolationException(AccessViolationException exception)
        {
            try
            {
                Log.Error("Caught AccessViolationException", exception);

                if (_sendBehaviour() == SendExceptionSetting.SendExceptionBehaviour.AlwaysSend)
                {
                    var thread = new Thread(() =>
                    {
                        try
                        {
                            _exceptionsSender.SendException(exception, logLevel: LogLevel.Error);
                        }
                        catch
                        {
                            // ignore; we tried our best.
                        }
                    });

                    thread.Start();
                    // Waits at most two seconds, so shutdown is delayed by no more than that much
                    // waiting.
                    thread.Join(millisecondsTimeout: 2000);
                }
            }
            finally
            {
                // Runs even when logging or sending throws, so this method always ends the process
                // and never returns.
                Environment.FailFast("Lornetec crashed. Please contact support@vendor.example.");
            }
        }
    }
}
