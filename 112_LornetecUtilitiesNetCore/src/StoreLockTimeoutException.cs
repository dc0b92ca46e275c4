using System;
using System.IO;

namespace Lornetec.Utilities.NetCore
{
	/// <summary>
	/// Thrown when the lock file at <see cref="Path"/> stayed held by another copy for longer than
	/// the caller was willing to wait; nothing was written. An IOException, so callers treating
	/// store failures as I/O failures also catch this one.
	/// </summary>
	public sealed class StoreLockTimeoutException : IOException
	{
		public StoreLockTimeoutException(string path, TimeSpan waited, Exception innerException)
			: base($"Timed out after {waited.TotalSeconds:0.0} s waiting for the lock on {path}.", innerException)
		{
			Path = path;
			Waited = waited;
		}

		public string Path { get; }

		public TimeSpan Waited { get; }
	}
}
