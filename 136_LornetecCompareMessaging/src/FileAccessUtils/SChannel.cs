using System;
using System.Runtime.InteropServices;
using log4net;

namespace Lornetec.CompareMessaging.FileAccessUtils
{
	/// <summary>
	/// The Windows TLS provider (Schannel). Its client session cache keeps negotiated credentials
	/// for reuse; when those go stale, emptying the cache makes the next connection do a full
	/// handshake.
	/// </summary>
	internal static class SChannel
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SChannel));

		[DllImport("schannel.dll", CharSet = CharSet.Unicode, EntryPoint = "SslEmptyCacheW", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool SslEmptyCache(string? targetName, uint flags);

		/// <summary>
		/// Empties the Schannel session cache so the next TLS connection negotiates afresh. False
		/// when nothing was flushed: not on Windows, or the call failed.
		/// </summary>
		public static bool TrySetForceNewHandshake()
		{
			if (!OperatingSystem.IsWindows())
			{
				return false;
			}

			try
			{
				return SslEmptyCache(null, 0);
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
				Logger.Debug("Unable to empty the Schannel session cache.", e);
				return false;
			}
		}
	}
}
