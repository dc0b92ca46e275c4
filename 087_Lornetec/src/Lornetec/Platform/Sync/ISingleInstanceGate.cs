using System;
using System.Threading;

namespace Lornetec.Platform.Sync
{
	/// <summary>
	///     Guards against more than one running instance of the app.
	/// </summary>
	public interface ISingleInstanceGate
	{
		/// <summary>
		///     Exclusive grab for the app's lifetime (waits up to the timeout); true if obtained.
		/// </summary>
		bool TryAcquire(TimeSpan timeout);

		/// <summary>
		/// Undocumented; the return value presumably mirrors TryAcquire and reports whether the
		/// grab succeeded.
		/// </summary>
		bool TryAcquireAdminEditor();

		void Release();
		/// <summary>
		/// Handle other processes can wait on until MarkAppAsReady is called.
		/// </summary>
		WaitHandle AppReady { get; }
		void MarkAppAsReady();
	}
}
