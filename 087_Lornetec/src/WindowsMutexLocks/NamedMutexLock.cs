using System;
using System.Runtime.Versioning;
using System.Threading;

using log4net;

namespace WindowsMutexLocks
{
	/// <summary>
	///     Windows implementation: a named <see cref="Mutex"/> in the session's local namespace.
	///     A mutex left behind by a holder that died is reported as abandoned and taken over.
	/// </summary>
	[SupportedOSPlatform("windows")]
	internal sealed class NamedMutexLock : IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(NamedMutexLock));

		private readonly Mutex _mutex;

		private NamedMutexLock(Mutex mutex)
		{
			_mutex = mutex;
		}

		/// <summary>Acquires the named mutex, waiting up to the timeout.</summary>
		/// <returns>A disposable that releases the mutex, or <c>null</c> if it stays held past the timeout.</returns>
		public static IDisposable Acquire(string name, TimeSpan timeout)
		{
			// The Local\ prefix scopes the name to the current session, so instances in other
			// sessions never contend.
			var mutex = new Mutex(false, @"Local\" + name);
			bool acquired;
			try
			{
				// Ownership belongs to the calling thread; Dispose must run on this same thread to
				// release it.
				acquired = mutex.WaitOne(timeout);
			}
			catch (AbandonedMutexException)
			{
				// Prior holder died mid-hold: we own the mutex now.
				acquired = true;
			}
			if (acquired)
				return new NamedMutexLock(mutex);
			// Dispose the handle on timeout so a failed attempt never keeps the named mutex object
			// alive.
			mutex.Dispose();
			return null;
		}

		public void Dispose()
		{
			try
			{
				_mutex.ReleaseMutex();
			}
			catch (ApplicationException ex)
			{
				// Disposed off the acquiring thread: the mutex stays held until that thread exits.
				Log.Error(
					"Process lock disposed off its acquiring thread; it stays held until that thread exits", ex);
			}
			// Runs even when release failed, so the handle is always closed exactly once.
			_mutex.Dispose();
		}
	}
}
