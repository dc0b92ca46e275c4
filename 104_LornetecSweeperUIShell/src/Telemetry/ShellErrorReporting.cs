using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.ExceptionHandling;
using Lornetec.Sweeper.UI.Shell.Settings;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Telemetry
{
    /// <summary>
    /// Catches the errors nothing else handled (unhandled exceptions of any thread, faulted tasks
    /// nobody awaited), logs them, and hands them to the exception handling of the shell while
    /// SendErrorReports is on.
    /// </summary>
    internal static class ShellErrorReporting
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ShellErrorReporting));

        private static int hooked;

        /// <summary>Hooks the process-wide handlers; a second call does nothing.</summary>
        public static void Hook()
        {
            if (Interlocked.Exchange(ref hooked, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The object is not always an Exception (other runtimes can throw anything).
            Exception exception = e.ExceptionObject as Exception
                ?? new Exception("Unhandled non-exception object: " + e.ExceptionObject);
            Log.Fatal($"Unhandled exception (terminating={e.IsTerminating})", exception);
            Report(exception);
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.Error("Unobserved task exception", e.Exception);
            Report(e.Exception);
            // Marked observed so the fault never takes the process down.
            e.SetObserved();
        }

        private static void Report(Exception exception)
        {
            try
            {
                if (ReportingSettings.SendErrorReports.Value)
                {
                    ExceptionsPubSub.Instance.RequestHandling(exception);
                }
            }
            catch (Exception reportFailure)
            {
                // Reporting must never throw out of a process-wide handler.
                Log.Warn("Failed to report an unhandled exception", reportFailure);
            }
        }
    }
}
