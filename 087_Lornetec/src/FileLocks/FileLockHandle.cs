using System;
using System.IO;
using System.Threading;

using log4net;

namespace FileLocks
{
	/// <summary>
	///     File-based cross-process lock: a <see cref="FileStream"/> opened exclusively per lock name
	///     under a given directory. The OS releases the lock when the stream is disposed or the
	///     process exits.
	/// </summary>
	internal sealed class FileLockHandle : IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(FileLockHandle));

		/// <summary>
		/// Polling interval between exclusive-open attempts; a 1 second timeout allows about 20
		/// retries.
		/// </summary>
		private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(50);

		/// <summary>Evaluated once per process; <see cref="IsFileLockingDisabled"/> may log a warning.</summary>
		private static readonly Lazy<bool> FileLockingDisabled = new(IsFileLockingDisabled);

		private readonly FileStream _stream;

		private FileLockHandle(FileStream stream)
		{
			_stream = stream;
		}

		/// <summary>Opens the lock file exclusively, retrying an exclusive open until the timeout.</summary>
		/// <returns>A disposable that owns the lock, or <c>null</c> if it stays held past the timeout.</returns>
		public static IDisposable Acquire(string directory, string name, TimeSpan timeout)
		{
			// Evaluated only so that the kill-switch warning is logged once.
			_ = FileLockingDisabled.Value;
			// Creates the directory when it is missing; an existing one is left as is.
			Directory.CreateDirectory(directory);
			var path = Path.Combine(directory, name + ".lock");
			var stopwatch = System.Diagnostics.Stopwatch.StartNew();
			while (true)
				try
				{
					// FileShare.None makes the open itself the lock: a second open of the same
					// path throws IOException while this stream lives.
					return new FileLockHandle(
						new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
				}
				catch (IOException) when (
					timeout == Timeout.InfiniteTimeSpan || stopwatch.Elapsed < timeout)
				{
					Thread.Sleep(RetryDelay);
				}
				catch (IOException)
				{
					// Timed out: the caller gets null rather than an exception.
					return null;
				}
		}

		private static bool IsFileLockingDisabled()
		{
			var variable = Environment.GetEnvironmentVariable("DOTNET_SYSTEM_IO_DISABLEFILELOCKING");
			// Either the environment variable ("1" or case-insensitive "true") or the AppContext
			// switch disables locking.
			var disabled = variable == "1" ||
			         string.Equals(variable, "true", StringComparison.OrdinalIgnoreCase) ||
			         (AppContext.TryGetSwitch("System.IO.DisableFileLocking", out var switchValue) && switchValue);
			if (disabled)
				Log.Warn("File locking is disabled; cross-process locks will not exclude other instances.");
			return disabled;
		}

		// The OS releases the lock when the stream closes.
		public void Dispose() => _stream.Dispose();
	}
}
