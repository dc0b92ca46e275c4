/*
 * Sends unhandled exceptions from the app domain, unobserved tasks and the Avalonia UI dispatcher
 * to a log4net error log and to telemetry, and forwards System.Diagnostics trace output to a
 * separate logger. Hook attaches the process-wide handlers and the trace listener, while
 * HookUiThread attaches only the dispatcher handler. Every handler goes through Write, which
 * catches any exception it raises.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Avalonia.Threading;
using Lornetec.Bind.UI.Shell.Telemetry;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.UI.Shell;

internal static class ShellErrorLogging
{
	private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!);

	public static void Hook()
	{
        // Covers every thread - the UI thread, background tasks, and any synchronization context.
		AppDomain.CurrentDomain.UnhandledException += (_, e) => {
            // ExceptionObject need not be an Exception; in that case null is passed and logged as
            // "(none)".
            Write(e.ExceptionObject as Exception);

            if (e.IsTerminating) {
				// The process is ending, so queued telemetry is flushed here, with the wait
				// limited to two seconds.
				BindTelemetry.Current?.Flush(TimeSpan.FromSeconds(2));
			}
		};
		TaskScheduler.UnobservedTaskException += (_, e) => Write(e.Exception);

        Trace.Listeners.Add(new TraceToLog());
	}

	public static void HookUiThread() => Dispatcher.UIThread.UnhandledException += (_, e) => Write(e.Exception);

    private static void Write(Exception? exception)
    {
        try {
            Log.Error($"Unhandled exception\n{(exception is null ? "(none)" : FailureCause.Of(exception))}");

            if (exception is not null) BindTelemetry.Current?.Error(exception, "shell");
        }
        catch {
        }
    }

	private sealed class TraceToLog : TraceListener
	{
		/// <summary>
		/// The guard is per thread, so traces raised on other threads are still logged while one
		/// thread is writing.
		/// </summary>
		[ThreadStatic]
		private static bool _writing;

		public override void TraceEvent(TraceEventCache? eventCache, string source, TraceEventType eventType, int id, string? message) => Emit(eventType, message);

		public override void TraceEvent(TraceEventCache? eventCache, string source, TraceEventType eventType, int id, string? format, params object?[]? args)
			=> Emit(eventType, args is { Length: > 0 } && format is not null ? string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args) : format);

		public override void Write(string? message) => Emit(TraceEventType.Information, message);

		public override void WriteLine(string? message) => Emit(TraceEventType.Information, message);

		private static void Emit(TraceEventType type, string? message)
		{
			// Writing to the log may itself trace - writing a trace while handling a trace would recurse
			// forever, so a re-entrant call drops the message rather than waits.
			if (_writing || string.IsNullOrEmpty(message)) return;

			_writing = true;

			try {
				// Critical (1) and Error (2) both map to Error. Verbose and activity events such
				// as Start and Stop have higher values and fall through to Debug.
				if (type <= TraceEventType.Error) TraceLog.Error(message);
				else if (type == TraceEventType.Warning) TraceLog.Warn(message);
				else if (type == TraceEventType.Information) TraceLog.Info(message);
				else TraceLog.Debug(message);
			}
			finally {
				// Resetting the flag in finally matters: if the logger threw, every later trace on
				// this thread would otherwise be dropped.
				_writing = false;
			}
		}

		private static readonly ILog TraceLog = LogManager.GetLogger("Lornetec.Bind.Engine");
	}
}
