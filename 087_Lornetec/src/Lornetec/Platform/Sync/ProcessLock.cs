using System;
using System.IO;

namespace Lornetec.Platform.Sync
{
	/// <summary>
	///     Cross-process lock: a named mutex on Windows, an exclusively opened lock file elsewhere.
	/// </summary>
	public static class ProcessLock
	{
		/// <summary>Acquires the named cross-process lock, waiting up to the timeout.</summary>
		/// <returns>A disposable that releases the lock, or <c>null</c> if it stays held past the timeout.</returns>
		public static IDisposable TryAcquire(string name, TimeSpan timeout)
		{
			// Non-Windows platforms get the lock file under the per-user directory; Windows uses
			// the session-local mutex.
			if (!OperatingSystem.IsWindows())
				return FileLocks.FileLockHandle.Acquire(GetLockDirectory(), name, timeout);
			return WindowsMutexLocks.NamedMutexLock.Acquire(name, timeout);
		}

		/// <summary>
		///     Acquires a file-based cross-process lock under an explicit directory.
		/// </summary>
		public static IDisposable TryAcquireIn(string directory, string name, TimeSpan timeout) =>
			FileLocks.FileLockHandle.Acquire(directory, name, timeout);

		// Per-user lock directory: ~/Library/Application Support/Lornetec/locks on macOS, otherwise
		// $XDG_RUNTIME_DIR/lornetec/locks, falling back to the temp directory when XDG is unset or empty.
		private static string GetLockDirectory()
		{
			// On macOS the directory is under the user profile, so it persists across reboots.
			if (OperatingSystem.IsMacOS())
				return Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
					"Library", "Application Support", "Lornetec", "locks");
			var runtimeDir = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR");
			// The temp fallback appends the user name so that different users on one machine get
			// separate lock directories.
			return string.IsNullOrEmpty(runtimeDir)
				? Path.Combine(Path.GetTempPath(), "lornetec-locks-" + Environment.UserName)
				: Path.Combine(runtimeDir, "lornetec", "locks");
		}
	}
}
