using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Lornetec.Utilities.NetCore
{
	/// <summary>
	/// An exclusive lock around a read-modify-write of shared on-disk state, so two copies of the
	/// app writing the same file from the same account cannot interleave.
	/// 
	/// AtomicFile keeps a file from being seen half-written. It does not keep two copies of the app
	/// from reading the same file and each writing back their own change, where the later write
	/// replaces everything the earlier one changed.
	/// </summary>
	public sealed class StoreLock : IDisposable
	{
		private static readonly ILog s_log = LogManager.GetLogger(typeof(StoreLock));

		/// <summary>
		/// How long a writer waits for a contended lock. This is a write the user asked for, and
		/// dropping it silently is worse than the short wait it costs.
		/// </summary>
		public static readonly TimeSpan ForWrite = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Waiting this long means another copy was writing the file, and that is worth recording.
		/// </summary>
		private static readonly TimeSpan s_contentionWorthRecording = TimeSpan.FromSeconds(1);

		/// <summary>
		/// The open handle is the lock: while it stays open, no other copy can open the lock file.
		/// </summary>
		private readonly FileStream m_held;
		private StoreLock(FileStream held) => m_held = held;

		public string Path => m_held.Name;

		/// <summary>
		/// The file the lock is taken on, for a target.
		/// Beside it rather than inside it, so the store, which owns its directory, never finds a
		/// foreign file in there.
		/// </summary>
		public static string PathFor(string target) => System.IO.Path.GetFullPath(target).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + ".lock";

		public static StoreLock Hold(string target, TimeSpan timeout)
		{
			string path = EnsurePath(target);
			// Stopwatch rather than the wall clock, so a clock change cannot shorten or stretch
			// the timeout. It spans all attempts.
			Stopwatch waited = Stopwatch.StartNew();
			for (int attempt = 1; ; attempt++)
			{
				StoreLock? held = TryHoldOnce(path, waited, timeout);
				if (held != null)
					return held;
				// Sleeps 5, 10, 15 ms and so on, reaching the 50 ms cap at the tenth attempt.
				Thread.Sleep(BackOff(attempt));
			}
		}

		/// <inheritdoc cref="Hold(string, TimeSpan)"/>
		/// <remarks>
		/// The wait is <see cref="Task.Delay(TimeSpan, CancellationToken)"/>, not
		/// <see cref="Thread.Sleep(TimeSpan)"/>, so no thread is blocked while waiting.
		/// </remarks>
		public static async Task<StoreLock> HoldAsync(string target, TimeSpan timeout, CancellationToken cancellationToken)
		{
			string path = EnsurePath(target);
			Stopwatch waited = Stopwatch.StartNew();
			for (int attempt = 1; ; attempt++)
			{
				// Cancellation is checked before each attempt, and Task.Delay throws as soon as
				// the token is cancelled mid-wait.
				cancellationToken.ThrowIfCancellationRequested();
				StoreLock? held = TryHoldOnce(path, waited, timeout);
				if (held != null)
					return held;
				await Task.Delay(BackOff(attempt), cancellationToken).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Takes the lock if it is free, without waiting for it and without implying failure.
		/// For work that may be skipped where another is in progress.
		/// </summary>
		public static StoreLock? TryHold(string target)
		{
			try
			{
				// Creating the directory is inside the try too, so an IOException or
				// UnauthorizedAccessException there also returns null rather than throwing.
				return new StoreLock(OpenRelease(EnsurePath(target)));
			}
			catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
			{
				return null;
			}
		}

		/// <summary>
		/// Runs <paramref name="body"/> under the lock and gives back what it produced.
		/// Use where the read happens under the lock -- reading once, deciding, writing once.
		/// </summary>
		public static T With<T>(string target, Func<T> body)
		{
			// Hold throws rather than returning without the lock, so body never runs unprotected.
			using (Hold(target, ForWrite))
				return body();
		}

		public static void With(string target, Action body)
		{
			using (Hold(target, ForWrite))
				body();
		}

		private static string EnsurePath(string target)
		{
			// A target given with a trailing separator, such as store/, still gets store.lock
			// beside it rather than a file inside it.
			string path = PathFor(target);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
			return path;
		}

		private static StoreLock? TryHoldOnce(string path, Stopwatch waited, TimeSpan timeout)
		{
			try
			{
				StoreLock held = new StoreLock(OpenRelease(path));
				// A wait this long means another copy on this account held the lock; without this
				// line the wait itself is invisible.
				if (waited.Elapsed >= s_contentionWorthRecording)
					s_log.Info($"Waited {waited.Elapsed.TotalSeconds:0.0} s for {path}: another copy on this account was writing it.");
				return held;
			}
			// A lock file held by another copy refuses the open with either exception.
			catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
			{
				// The timeout is checked only after a refused attempt, so a zero timeout still
				// makes one attempt before throwing.
				if (waited.Elapsed < timeout)
					return null;
				// Waiting out the timeout and writing anyway writes underneath whoever holds it --
				// exactly what the lock exists to prevent.
				s_log.Warn($"Gave up after {waited.Elapsed.TotalSeconds:0.0} s waiting for {path}; nothing was written. {exception.Message}");
				throw new StoreLockTimeoutException(path, waited.Elapsed, exception);
			}
		}

		// The lock file stays in place after its holder closes it, so every copy locks the same file.
		private static FileStream OpenRelease(string path) =>
			new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.None);

		/// <summary>
		/// Short waits at first for the common case of a writer finishing soon, then longer ones,
		/// capped at 50 ms.
		/// </summary>
		private static TimeSpan BackOff(int attempt) =>
			TimeSpan.FromMilliseconds(Math.Min(5 * attempt, 50));

		/// <summary>
		/// Closing the handle releases the lock; the lock file itself stays for the next holder.
		/// </summary>
		public void Dispose() => m_held.Dispose();
	}
}
