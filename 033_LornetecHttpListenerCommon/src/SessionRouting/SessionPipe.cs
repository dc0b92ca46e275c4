using System;
using System.ComponentModel;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;

namespace Lornetec.HttpListener.Common.SessionRouting;

/// <summary>
/// The pipe that the desktop app in one Windows session serves its listener on, and the checks
/// the listener service makes on it.
/// </summary>
[SupportedOSPlatform("windows")]
public static class SessionPipe
{
	private const int ErrorFileNotFound = 2;

	[DllImport("kernel32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool GetNamedPipeServerSessionId(SafePipeHandle pipe, out uint serverSessionId);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "WaitNamedPipeW", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool WaitNamedPipe(string name, uint timeout);

	/// <summary>
	/// The pipe name for the listener port <paramref name="port"/> in session
	/// <paramref name="session"/>, e.g. "lornetec_http_8765_S2": one pipe per port and session.
	/// </summary>
	public static string Name(int port, uint session)
	{
		return $"lornetec_http_{port}_S{session}";
	}

	/// <summary>
	/// The session of the process serving the pipe that <paramref name="pipe"/> is connected to,
	/// or null when Windows cannot tell.
	/// </summary>
	public static uint? ServerSession(PipeStream pipe)
	{
		return GetNamedPipeServerSessionId(pipe.SafePipeHandle, out var session) ? session : null;
	}

	/// <summary>
	/// True when a pipe of that name exists, whether or not an instance is free right now. Does
	/// not connect to it, so no instance is used up.
	/// </summary>
	public static bool Exists(string pipeName)
	{
		if (WaitNamedPipe(@"\\.\pipe\" + pipeName, 1))
			return true;

		// A timeout means the pipe exists but all its instances are busy.
		return Marshal.GetLastWin32Error() != ErrorFileNotFound;
	}
}
