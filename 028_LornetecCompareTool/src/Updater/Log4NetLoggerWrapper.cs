using System;
using log4net.Util;

namespace Lornetec.CompareTool.Updater
{
	using Microsoft.Extensions.Logging;

	public class Log4NetLoggerWrapper : ILogger
	{
		/// <summary>
		/// The internal Log4Net logger instance.
		/// </summary>
		private static readonly log4net.ILog log4netLogger = log4net.LogManager.GetLogger(typeof(Log4NetLoggerWrapper));

		/// <summary> Writes a log entry. </summary>
		/// <param name="logLevel"> Entry will be written on this level. </param>
		/// <param name="eventId"> Id of the event. </param>
		/// <param name="state"> The entry to be written. Can be also an object. </param>
		/// <param name="exception"> The exception related to this entry. </param>
		/// <param name="formatter"> Function to create a <see cref="System.String"/> message of the <paramref name="state"/> and <paramref name="exception"/>. </param>
		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
			Func<TState, Exception, string> formatter)
		{
			// Without a formatter there is no message to build, so the entry is dropped.
			if (formatter == null) return;
			var message = formatter(state, exception);
			// An entry is skipped only when it has neither message text nor an exception; an
			// exception with an empty message is still logged.
			if (string.IsNullOrEmpty(message) && null==exception) return;
			switch(logLevel)
			{
				case LogLevel.Information:
					log4netLogger.Info(message, exception);
					break;
				case LogLevel.Warning:
					log4netLogger.Warn(message, exception);
					break;
				case LogLevel.Error:
					log4netLogger.Error(message, exception);
					break;
				case LogLevel.Critical:
					log4netLogger.Fatal(message, exception);
					break;
				// log4net has no trace level, so Trace and None both fall through to Debug with
				// Debug.
				case LogLevel.Trace:
				case LogLevel.Debug:
				case LogLevel.None:
					log4netLogger.Debug(message, exception);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Always true; level filtering is left to the log4net configuration.
		/// </summary>
		public bool IsEnabled(LogLevel logLevel)
		{
			return true;
		}
		/// <summary> Marks the begin of a logical scope. </summary>
		/// <param name="state"> An object for querying the scope. </param>
		public IDisposable BeginScope<TState>(TState state)
		{
			// Scopes share the per-thread "scope" stack, so they must be disposed on the same
			// thread and in reverse order of creation, or the wrong entry is popped.
			var stack = log4net.ThreadContext.Stacks["scope"];
			// A null state still pushes an empty string, so each Pop stays matched with a Push.
			stack.Push(state?.ToString() ?? string.Empty);
			return new DisposableContext(() => stack.Pop());
		}

		/// <inheritdoc />
		private class DisposableContext : IDisposable
		{
			private readonly Action _method;

			public DisposableContext(Action a)
			{
				_method = a;
			}

			public void Dispose()
			{
				_method();
			}
		}
	}
}
