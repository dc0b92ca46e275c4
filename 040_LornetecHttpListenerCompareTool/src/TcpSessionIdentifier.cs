/*
 * Maps a client TCP endpoint to the Windows user behind it in three lookups: the connection table
 * gives the owning process ID, WTSEnumerateProcesses maps that process to a session, and
 * WTSQuerySessionInformation reads the session's user name. Each empty lookup logs a warning and
 * returns null, and exceptions are caught, so callers see only a name or null.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using log4net;

namespace Lornetec.HttpListener.CompareTool
{
    public static class TcpSessionIdentifier
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // ── Win32 structs and P/Invoke ────────────────────────────────────────

        [StructLayout(LayoutKind.Sequential)]
        private struct SessionProcessInfo
        {
            /// <summary>
            /// Field order and sizes must match the native per-process record, because the returned
            /// array is walked by a fixed stride; the two pointers are not read here.
            /// </summary>
            public uint SessionId;
            public uint ProcessId;
            public IntPtr ProcessNamePointer;
            public IntPtr UserSidPointer;
        }

        [DllImport("Wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSEnumerateProcesses(
            IntPtr hServer, uint Reserved, uint Version,
            out IntPtr ppProcessInfo, out uint pCount);

        [DllImport("Wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WTSQuerySessionInformation(
            IntPtr hServer, uint sessionId, int wtsInfoClass,
            out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("Wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        // ── Public API ────────────────────────────────────────────────────────

        /// <summary>
        /// Returns the Windows username (e.g. "DOMAIN\user") of the user who
        /// owns the TCP socket at the given client address/port, or null if it
        /// could not be determined.
        /// </summary>
        public static string GetUsernameForConnection(IPAddress clientIp, int clientPort)
        {
            try
            {
                // Normalise IPv4-mapped-over-IPv6 (e.g. ::ffff:127.0.0.1 → 127.0.0.1)
                var normalisedIp = clientIp.IsIPv4MappedToIPv6
                    ? clientIp.MapToIPv4()
                    : clientIp;

                // Step 1: Walk the TCP connection table to find the owning PID
                var pid = TcpConnectionOwnerResolver.FindOwningPid(normalisedIp, clientPort);
                if (pid == null)
                {
                    Log.Warn($"No owning PID found for {normalisedIp}:{clientPort} (Family={normalisedIp.AddressFamily})");
                    return null;
                }

                // Step 2: Resolve PID to session ID
                var sessionId = GetSessionIdForPid(pid.Value);
                if (sessionId == null)
                {
                    Log.Warn($"Could not find session ID for PID {pid.Value} via WTSEnumerateProcesses");
                    return null;
                }

                // Step 3: Resolve session ID to "DOMAIN\User"
                var username = GetUsernameForSession(sessionId.Value);
                if (username == null)
                {
                    Log.Warn($"WTSQuerySessionInformation returned no username for session {sessionId.Value} (PID {pid.Value})");
                    return null;
                }

                Log.Debug($"Resolved {normalisedIp}:{clientPort} -> PID {pid.Value} -> Session {sessionId.Value} -> User '{username}'");
                return username;
            }
            catch (Exception ex)
            {
                // Catches everything, including resolver or marshalling failures, so a lookup
                // problem never escapes to the request pipeline; the un-normalised address is
                // logged.
                Log.Error($"Exception resolving {clientIp}:{clientPort}", ex);
                return null;
            }
        }

        // ── Private helpers ───────────────────────────────────────────────────

        private static uint? GetSessionIdForPid(uint targetPid)
        {
            // IntPtr.Zero selects the local server, Reserved is 0 and Version 1; on failure no
            // buffer was handed out, so the early return has nothing to free.
            if (!WTSEnumerateProcesses(IntPtr.Zero, 0, 1, out var pInfo, out var count))
            {
                var err = Marshal.GetLastWin32Error();
                Log.Warn($"WTSEnumerateProcesses failed, Win32 error: {err}");
                return null;
            }

            try
            {
                // Records sit at a fixed stride: in a 64-bit process the struct is 4 + 4 + 8 + 8 =
                // 24 bytes, so record 3 starts at pInfo + 72; in 32-bit it is 16 bytes.
                var structSize = Marshal.SizeOf<SessionProcessInfo>();
                var current = pInfo;

                for (uint i = 0; i < count; i++)
                {
                    var proc = Marshal.PtrToStructure<SessionProcessInfo>(current);
                    // The first matching PID wins; returning inside the try still runs the
                    // finally, so the buffer is freed on every path.
                    if (proc.ProcessId == targetPid)
                        return proc.SessionId;
                    current = IntPtr.Add(current, structSize);
                }

                return null; // PID not in enumeration — process may have exited
            }
            finally
            {
                WTSFreeMemory(pInfo);
            }
        }

        private static string GetUsernameForSession(uint sessionId)
        {
            // Selects the user-name entry among the session information classes; the text comes
            // back as Unicode, matching PtrToStringUni below.
            const int WTSUserName = 5;

            // A failed call or a reply of one byte or less yields null without reading the buffer.
            if (!WTSQuerySessionInformation(
                    IntPtr.Zero, sessionId, WTSUserName,
                    out var buffer, out var bytesReturned)
                || bytesReturned <= 1)
            {
                return null;
            }

            var name = Marshal.PtrToStringUni(buffer);
            // PtrToStringUni has already copied the text into a managed string, so freeing the
            // native buffer here leaves name intact.
            WTSFreeMemory(buffer);
            return string.IsNullOrEmpty(name) ? null : name;
        }
    }
}
