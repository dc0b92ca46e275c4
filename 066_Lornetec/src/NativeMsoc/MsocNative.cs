/*
 * P/Invoke bindings for the native msoc library's encrypt, decrypt and error-message exports.
 * Encrypt and Decrypt choose the UTF-16 entry points on Windows and the ANSI ones on other
 * platforms, and always pass a null options pointer. Both take the output path before the input
 * path, and they return the raw native result code unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeMsoc {
	internal static class MsocNative {
		[DllImport("msoc", EntryPoint="MSOC_encrypt", CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.Cdecl)]
		private static extern int EncryptWide([MarshalAs(UnmanagedType.LPWStr)] string outFile, [MarshalAs(UnmanagedType.LPWStr)] string inFile, [MarshalAs(UnmanagedType.LPWStr)] string pass, IntPtr options);

		[DllImport("msoc", EntryPoint="MSOC_decrypt", CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.Cdecl)]
		private static extern int DecryptWide([MarshalAs(UnmanagedType.LPWStr)] string outFile, [MarshalAs(UnmanagedType.LPWStr)] string inFile, [MarshalAs(UnmanagedType.LPWStr)] string pass, IntPtr options);

		[DllImport("msoc", EntryPoint="MSOC_encryptA", CharSet=CharSet.Ansi, ExactSpelling=true, CallingConvention=CallingConvention.Cdecl)]
		private static extern int EncryptAnsi([MarshalAs(UnmanagedType.LPStr)] string outFile, [MarshalAs(UnmanagedType.LPStr)] string inFile, [MarshalAs(UnmanagedType.LPStr)] string pass, IntPtr options);

		[DllImport("msoc", EntryPoint="MSOC_decryptA", CharSet=CharSet.Ansi, ExactSpelling=true, CallingConvention=CallingConvention.Cdecl)]
		private static extern int DecryptAnsi([MarshalAs(UnmanagedType.LPStr)] string outFile, [MarshalAs(UnmanagedType.LPStr)] string inFile, [MarshalAs(UnmanagedType.LPStr)] string pass, IntPtr options);

		[DllImport("msoc", EntryPoint="MSOC_getErrMessage", ExactSpelling=true, CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr GetErrMessage(int errorCode);

		/// <summary>
		/// Reads the native message as an ANSI string. If the returned pointer is zero,
		/// GetErrorMessage(-4) yields "Unknown error (-4)" instead.
		/// </summary>
		public static string GetErrorMessage(int errorCode) {
			IntPtr intPtr = MsocNative.GetErrMessage(errorCode);
			string result;
			if (intPtr != IntPtr.Zero) {
				result = Marshal.PtrToStringAnsi(intPtr) ?? $"Unknown error ({errorCode})";
			} else {
				result = $"Unknown error ({errorCode})";
			}
			return result;
		}

		public static int Encrypt(string outFile, string inFile, string password) {
			// Off Windows, the paths and the password are all marshalled as single-byte ANSI
			// strings for the A exports.
			if (!MsocNative.IsWindows()) {
				return MsocNative.EncryptAnsi(outFile, inFile, password, IntPtr.Zero);
			}
			return MsocNative.EncryptWide(outFile, inFile, password, IntPtr.Zero);
		}

		public static int Decrypt(string outFile, string inFile, string password) {
			if (!MsocNative.IsWindows()) {
				return MsocNative.DecryptAnsi(outFile, inFile, password, IntPtr.Zero);
			}
			return MsocNative.DecryptWide(outFile, inFile, password, IntPtr.Zero);
		}

		/// <summary>
		/// The platform check runs on every call; its result is not cached.
		/// </summary>
		private static bool IsWindows() {
			return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
		}
	}
}
