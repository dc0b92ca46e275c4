using System;
using System.Net;
using System.Runtime.InteropServices;
using log4net;

namespace Lornetec.HttpListener.Common
{
    public static class TcpSessionIdentifier
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(TcpSessionIdentifier));

        /// <summary>
        /// Mirrors the native process-info record, field by field. ProcessName and UserSid point
        /// into memory owned by WTS and become invalid once that memory is freed.
        /// </summary>
        struct WtsProcessInfo
        {
            public uint SessionId;

            public uint ProcessId;

            public IntPtr ProcessName;

            public IntPtr UserSid;
        }

        /// <summary>
        /// Version must be 1. IntPtr.Zero selects the local server.
        /// </summary>
        [DllImport("Wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSEnumerateProcesses(
            IntPtr hServer, uint reserved, uint version,
            out IntPtr ppProcessInfo, out uint pCount);

        [DllImport("Wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(
            IntPtr hServer, uint sessionId, int wtsInfoClass,
            out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("Wtsapi32.dll")]
        static extern void WTSFreeMemory(IntPtr ptr);

        /// <summary>
        /// Resolves in order: connection, then owning PID, then session, then user name. Each
        /// failing step is logged and yields null, and exceptions are logged and swallowed, so
        /// callers only ever see a name or null.
        /// </summary>
        public static string GetUsernameForConnection(IPAddress clientIp, int clientPort)
        {
            try
            {
                // Necessary because the Windows IP Helper API (GetExtendedTcpTable)
                // does not understand the dual-stack IPv6 socket representation
                // of IPv4 connections
                var ip = clientIp;

                // If the connection arrived on a dual-stack IPv6 socket...
                if (clientIp.IsIPv4MappedToIPv6)
                {
                    // ...then lookup the PID of the IPv4-mapped IPv6 address
                    // that actually maps to an IPv4 socket/port
                    ip = clientIp.MapToIPv4();
                }

                // Find the process that owns the client end of the TCP connection
                var pid = TcpConnectionOwnerResolver.FindOwningPid(ip, clientPort);

                // Connections the tables don't list end here, for example those from another
                // machine or ones already closed.
                if (pid is null)
                {
                    _log.Warn($"No owning PID found for {ip}:{clientPort} (Family={ip.AddressFamily})");

                    return null;
                }

                var sessionId = GetSessionIdForPid(pid.Value);

                if (sessionId is null)
                {
                    _log.Warn($"Could not find session ID for PID {pid.Value} via WTSEnumerateProcesses");

                    return null;
                }

                var username = GetUsernameForSession(sessionId.Value);

                if (username is null)
                {
                    _log.Warn($"WTSQuerySessionInformation returned no username for session {sessionId.Value} (PID {pid.Value})");

                    return null;
                }

                _log.Debug($"Resolved {ip}:{clientPort} -> PID {pid.Value} -> Session {sessionId.Value} -> User '{username}'");

                return username;
            }
            catch (Exception ex)
            {
                _log.Error($"Exception resolving {clientIp}:{clientPort}", ex);

                return null;
            }
        }

        /// <summary>
        /// Retrieves the Windows session identifier of the process that owns 
        /// the client end of a TCP/IP connection.
        /// </summary>
        /// <returns>
        /// The session identifier if the owning process can be found; 
        /// otherwise, <see langword="null" />.
        /// </returns>
        public static uint? GetSessionIdForConnection(IPAddress clientIp, int clientPort)
        {
            // Uses the same IPv4-mapped conversion as GetUsernameForConnection. Unlike that
            // method, a missing PID is not logged.
            try
            {
                // Note:
                // Necessary because the Windows IP Helper API (GetExtendedTcpTable)
                // does not understand the dual-stack IPv6 socket representation
                // of IPv4 connections
                var pid = TcpConnectionOwnerResolver.FindOwningPid(
                    clientIp.IsIPv4MappedToIPv6 ? clientIp.MapToIPv4() : clientIp, clientPort);

                if (pid is null)
                {
                    return null;
                }

                return GetSessionIdForPid(pid.Value);
            }
            catch (Exception ex)
            {
                _log.Error($"Exception resolving the session of {clientIp}:{clientPort}", ex);
            }

            return null;
        }

        /// <summary>
        /// Retrieves the <see cref="WtsProcessInfo.SessionId" /> via enumeration of all Windows processes 
        /// on the local server, looking for the specified <paramref name="pid" />.
        /// </summary>
        /// <remarks>
        /// <see href="https://learn.microsoft.com/en-us/windows/win32/termserv/wts-current-server-handle" />
        /// </remarks>
        /// <returns>
        /// The session identifier of the process; otherwise, <see langword="null" />.
        /// </returns>
        private static uint? GetSessionIdForPid(uint pid)
        {
            // Enumerate all processes to find the one with the given PID
            if (!WTSEnumerateProcesses(IntPtr.Zero, 0, 1, out var pProcessInfo, out var pCount))
            {
                // This must run before any other call so that the last Win32 error is not
                // overwritten.
                var error = Marshal.GetLastWin32Error();

                _log.Warn($"WTSEnumerateProcesses failed, Win32 error: {error}");

                return null;
            }

            try
            {
                var structSize = Marshal.SizeOf<WtsProcessInfo>();
                var current = pProcessInfo;

                // A linear scan over every process. The first entry with a matching PID decides
                // the session.
                for (uint i = 0; i < pCount; i++)
                {
                    var proc = Marshal.PtrToStructure<WtsProcessInfo>(current);

                    if (proc.ProcessId == pid)
                    {
                        // Returning inside the try still runs the finally, so the enumeration
                        // buffer is freed on every path.
                        return proc.SessionId;
                    }

                    current += structSize;
                }

                return null;
            }
            finally { WTSFreeMemory(pProcessInfo); }
        }

        private static string GetUsernameForSession(uint sessionId)
        {
            // This is the user-name member of the WTS info-class enumeration.
            const int WTSUserName = 5;

            // Query the username for the session ID, otherwise...
            if (!WTSQuerySessionInformation(IntPtr.Zero, sessionId, WTSUserName, out var buffer, out var bytesReturned))
            {
                return null;
            }

            // ...check for only one byte being returned 
            // by Windows (empty string buffer returned = effectively
            // no username available), such as when the process being
            // owned belongs to SYSTEM or NETWORK SERVICE
            if (bytesReturned <= 1)
            {
                return null;
            }

            var username = Marshal.PtrToStringUni(buffer);

            // The string is copied into managed memory first, so freeing the native buffer here is
            // safe for the returned value.
            WTSFreeMemory(buffer);

            if (!string.IsNullOrEmpty(username))
            {
                return username;
            }

            return null;
        }
    }
}
