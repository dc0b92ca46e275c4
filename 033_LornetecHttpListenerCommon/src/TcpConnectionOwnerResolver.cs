/*
 * Finds which local process holds a given TCP endpoint by reading the Windows IP Helper connection
 * tables. FindOwningPid picks the IPv4 or IPv6 path from the address family, snapshots the whole
 * matching table through ListTcpConnections or ListTcp6Connections, and returns the owning PID of
 * the first row whose local address and port equal the given endpoint. Each list method calls
 * GetExtendedTcpTable twice: first to learn the buffer size, then to fill an unmanaged buffer it
 * frees before returning. Native rows are read through the sequential row structs and copied into
 * the small managed info structs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using log4net;

namespace Lornetec.HttpListener.Common
{
    public static class TcpConnectionOwnerResolver
    {
        /*
            NOTE

            This class figures out which process the specified TCP socket
            connection is tied to, by looking the connection up in the
            system's TCP tables.

            ---------------------------------------------------------------------------
            <see cref="https://learn.microsoft.com/en-us/windows/win32/api/iphlpapi/nf-iphlpapi-getextendedtcptable" />
            <see cref="https://learn.microsoft.com/en-us/windows/win32/api/tcpmib/ne-tcpmib-tcp_table_class" />
        */

        private static readonly ILog _log = LogManager.GetLogger(typeof(TcpConnectionOwnerResolver));

        /// <summary>
        /// Each call returns zero on success or a Win32 error code directly, and the list methods
        /// read that return value rather than the last-error slot.
        /// </summary>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern uint GetExtendedTcpTable(
            IntPtr pTcpTable, ref int dwOutBufLen, bool bOrder, int ipVersion, int tblClass, uint dwReserved);

        /// <summary>
        /// The endpoint is compared against the local end of each row, so the PID returned is the
        /// process that has this address and port as its own side of a connection; null means no
        /// match, an unsupported family, or a row owned by PID 0.
        /// </summary>
        public static uint? FindOwningPid(IPAddress clientIp, int clientPort)
        {
            // An unchecked cast keeps only the low 16 bits, so an out-of-range port wraps instead
            // of throwing, for example 65537 becomes 1.
            var targetPort = unchecked((ushort)clientPort);

            switch (clientIp.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                {
                    // The address bytes are read as a uint in the same byte order the row's
                    // LocalAddress field is read from native memory, so the two values compare
                    // directly.
                    var targetAddr = BitConverter.ToUInt32(clientIp.GetAddressBytes(), 0);
                    var match = ListTcpConnections().FirstOrDefault(
                        c => c.LocalAddr == targetAddr && c.LocalPort == targetPort);

                    // With no match, FirstOrDefault yields a default struct whose OwningPid is 0,
                    // which is turned into null here.
                    return match.OwningPid != 0 ? match.OwningPid : null;
                }

                case AddressFamily.InterNetworkV6:
                {
                    var targetAddrBytes = clientIp.GetAddressBytes();
                    var match = ListTcp6Connections().FirstOrDefault(
                        c => c.LocalAddrBytes.SequenceEqual(targetAddrBytes) && c.LocalPort == targetPort);

                    return match.OwningPid != 0 ? match.OwningPid : null;
                }

                default:
                    // Only IPv4 and IPv6 are handled; any other family is logged and returns null
                    // without touching the tables.
                    _log.Warn($"Unsupported address family {clientIp.AddressFamily} for {clientIp}:{clientPort}");

                    return null;
            }
        }

        private static List<TcpConnectionInfo> ListTcpConnections()
        {
            // Table class 4 requests rows in every connection state, each carrying the owning PID.
            const int AF_INET = 2, TCP_TABLE_OWNER_PID_ALL = 4;

            var result = new List<TcpConnectionInfo>();
            var buf = IntPtr.Zero;
            var bufLen = 0;

            // This call passes no buffer, so its only use is to write the required size into
            // bufLen; its return code is ignored.
            GetExtendedTcpTable(IntPtr.Zero, ref bufLen, false, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0);

            buf = Marshal.AllocHGlobal(bufLen);

            // The try/finally frees the buffer on every exit, including the early return on error
            // and any marshalling exception.
            try
            {
                var error = GetExtendedTcpTable(buf, ref bufLen, false, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0);

                if (error != 0)
                {
                    // On failure an empty list is returned, which FindOwningPid treats as no
                    // match.
                    _log.Warn($"GetExtendedTcpTable failed with error {error}");

                    return result;
                }

                // The table starts with a 4-byte row count, followed by the rows back to back, so
                // the first row begins 4 bytes in.
                var numEntries = Marshal.ReadInt32(buf);
                var rowPtr = buf + 4;
                // Rows are stepped by the managed size of the struct, six uints or 24 bytes, which
                // must equal the native row size for the loop to land on each row.
                var rowSize = Marshal.SizeOf<TcpRowOwnerPid>();

                for (var i = 0; i < numEntries; i++)
                {
                    var row = Marshal.PtrToStructure<TcpRowOwnerPid>(rowPtr);
                    // The port sits in network byte order in the low 16 bits of a uint. On a
                    // little-endian host port 8080 (0x1F90) reads as 0x901F; masking, casting to
                    // short and swapping gives 0x1F90 back, and the cast to ushort keeps ports
                    // above 32767 positive.
                    var localPort = (ushort)IPAddress.NetworkToHostOrder(
                        (short)(row.LocalPort & 0xFFFF)
                    );

                    result.Add(new TcpConnectionInfo(row.LocalAddress, localPort, row.OwningPid));
                    rowPtr += rowSize;
                }
            }
            finally { Marshal.FreeHGlobal(buf); }

            return result;
        }

        /// <summary>
        /// Retrieves the owning PID for each IPv6 TCP connection 
        /// (e.g. the process that owns the socket for each IPv6 TCP request).
        /// </summary>
        private static List<Tcp6ConnectionInfo> ListTcp6Connections()
        {
            // The IPv6 path uses the same two-call, count-then-rows pattern as the IPv4 list, only
            // with family 23 and the larger IPv6 row.
            const int AF_INET6 = 23, TCP_TABLE_OWNER_PID_ALL = 4;

            var result = new List<Tcp6ConnectionInfo>();
            var bufLen = 0;

            GetExtendedTcpTable(IntPtr.Zero, ref bufLen, false, AF_INET6, TCP_TABLE_OWNER_PID_ALL, 0);

            var buf = Marshal.AllocHGlobal(bufLen);

            try
            {
                var error = GetExtendedTcpTable(buf, ref bufLen, false, AF_INET6, TCP_TABLE_OWNER_PID_ALL, 0);

                if (error != 0)
                {
                    _log.Warn($"GetExtendedTcpTable (IPv6) failed with error {error}");

                    return result;
                }

                var numEntries = Marshal.ReadInt32(buf);
                var rowPtr = buf + 4;
                // Eight fields, including two 16-byte inline arrays, give a 56-byte stride.
                var rowSize = Marshal.SizeOf<Tcp6RowOwnerPid>();

                for (var i = 0; i < numEntries; i++)
                {
                    var row = Marshal.PtrToStructure<Tcp6RowOwnerPid>(rowPtr);
                    var localPort = (ushort)IPAddress.NetworkToHostOrder(
                        (short)(row.LocalPort & 0xFFFF)
                    );

                    result.Add(new Tcp6ConnectionInfo(row.LocalAddress, localPort, row.OwningPid));
                    rowPtr += rowSize;
                }
            }
            finally { Marshal.FreeHGlobal(buf); }

            return result;
        }

        /// <summary>
        /// Immutable snapshot of one IPv4 row with value equality over all three fields; the
        /// members below spell out record-style equality, hashing, printing and deconstruction by
        /// hand.
        /// </summary>
        readonly struct TcpConnectionInfo(uint localAddr, ushort localPort, uint owningPid)
            : IEquatable<TcpConnectionInfo>
        {
            public readonly uint LocalAddr { get; } = localAddr;

            public readonly ushort LocalPort { get; } = localPort;

            public readonly uint OwningPid { get; } = owningPid;

            /// <summary>
            /// Produces text such as "TcpConnectionInfo { LocalAddr = 16777343, LocalPort = 8080,
            /// OwningPid = 4312 }".
            /// </summary>
            public override readonly string ToString()
            {
                var sb = new System.Text.StringBuilder();

                sb.Append("TcpConnectionInfo");
                sb.Append(" { ");

                if (PrintMembers(sb))
                {
                    sb.Append(' ');
                }

                sb.Append('}');

                return sb.ToString();
            }

            private readonly bool PrintMembers(System.Text.StringBuilder sb)
            {
                sb.Append("LocalAddr = ");
                sb.Append(LocalAddr.ToString());
                sb.Append(", LocalPort = ");
                sb.Append(LocalPort.ToString());
                sb.Append(", OwningPid = ");
                sb.Append(OwningPid.ToString());

                return true;
            }

            public static bool operator !=(TcpConnectionInfo left, TcpConnectionInfo right)
            {
                return !(left == right);
            }

            public static bool operator ==(TcpConnectionInfo left, TcpConnectionInfo right)
            {
                return left.Equals(right);
            }

            public override readonly int GetHashCode()
            {
                // Folds the three field hashes together with a fixed multiplier, so equal values
                // always give equal hashes.
                return (EqualityComparer<uint>.Default.GetHashCode(LocalAddr) * -1521134295
                    + EqualityComparer<ushort>.Default.GetHashCode(LocalPort)) * -1521134295
                    + EqualityComparer<uint>.Default.GetHashCode(OwningPid);
            }

            public override readonly bool Equals(object obj)
            {
                return obj is TcpConnectionInfo other && Equals(other);
            }

            public readonly bool Equals(TcpConnectionInfo other)
            {
                return EqualityComparer<uint>.Default.Equals(LocalAddr, other.LocalAddr) &&
                    EqualityComparer<ushort>.Default.Equals(LocalPort, other.LocalPort) &&
                    EqualityComparer<uint>.Default.Equals(OwningPid, other.OwningPid);
            }

            public readonly void Deconstruct(out uint localAddr, out ushort localPort, out uint owningPid)
            {
                localAddr = LocalAddr;
                localPort = LocalPort;
                owningPid = OwningPid;
            }
        }

        /// <summary>
        /// IPv6 counterpart of TcpConnectionInfo, holding the 16 address bytes as an array taken
        /// from the marshalled row.
        /// </summary>
        readonly struct Tcp6ConnectionInfo(byte[] localAddrBytes, ushort localPort, uint owningPid)
            : IEquatable<Tcp6ConnectionInfo>
        {
            public readonly byte[] LocalAddrBytes { get; } = localAddrBytes;

            public readonly ushort LocalPort { get; } = localPort;

            public readonly uint OwningPid { get; } = owningPid;

            public override readonly string ToString()
            {
                var sb = new System.Text.StringBuilder();

                sb.Append("Tcp6ConnectionInfo");
                sb.Append(" { ");

                if (PrintMembers(sb))
                {
                    sb.Append(' ');
                }

                sb.Append('}');

                return sb.ToString();
            }

            private readonly bool PrintMembers(System.Text.StringBuilder sb)
            {
                sb.Append("LocalAddr = ");
                sb.Append(LocalAddrBytes);
                sb.Append(", LocalPort = ");
                sb.Append(LocalPort.ToString());
                sb.Append(", OwningPid = ");
                sb.Append(OwningPid.ToString());

                return true;
            }

            public static bool operator !=(Tcp6ConnectionInfo left, Tcp6ConnectionInfo right)
            {
                return !(left == right);
            }

            public static bool operator ==(Tcp6ConnectionInfo left, Tcp6ConnectionInfo right)
            {
                return left.Equals(right);
            }

            public override readonly int GetHashCode()
            {
                return (EqualityComparer<byte[]>.Default.GetHashCode(LocalAddrBytes) * -1521134295
                    + EqualityComparer<ushort>.Default.GetHashCode(LocalPort)) * -1521134295
                    + EqualityComparer<uint>.Default.GetHashCode(OwningPid);
            }

            public override readonly bool Equals(object obj)
            {
                return obj is Tcp6ConnectionInfo other && Equals(other);
            }

            public readonly bool Equals(Tcp6ConnectionInfo other)
            {
                return EqualityComparer<byte[]>.Default.Equals(LocalAddrBytes, other.LocalAddrBytes) &&
                    EqualityComparer<ushort>.Default.Equals(LocalPort, other.LocalPort) &&
                    EqualityComparer<uint>.Default.Equals(OwningPid, other.OwningPid);
            }

            public readonly void Deconstruct(out byte[] localAddrBytes, out ushort localPort, out uint owningPid)
            {
                localAddrBytes = LocalAddrBytes;
                localPort = LocalPort;
                owningPid = OwningPid;
            }
        }

        /// <summary>
        /// Sequential layout keeps the fields in declaration order; reordering, adding or removing
        /// a field would shift every later read and the row stride.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TcpRowOwnerPid
        {
            /// <summary>
            /// In the IPv4 row the state comes first, unlike the IPv6 row where it follows the
            /// remote fields.
            /// </summary>
            public uint State;
            public uint LocalAddress;
            /// <summary>
            /// Only the low 16 bits carry the port, in network byte order.
            /// </summary>
            public uint LocalPort;
            public uint RemoteAddress;
            public uint RemotePort;
            public uint OwningPid;
        }

        /// <summary>
        /// Mirrors the fields of <c>MIB_TCP6ROW_OWNER_PID</c> 
        /// (primary - <see href="https://learn.microsoft.com/en-us/windows/win32/api/tcpmib/ns-tcpmib-mib_tcp6row_owner_pid" />)
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Tcp6RowOwnerPid
        {
            /// <summary>
            /// ByValArray with SizeConst 16 marshals the address as 16 inline bytes rather than a
            /// pointer, which is what keeps the struct at its native size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] LocalAddress;

            /// <summary>
            /// Read only to keep the layout aligned; the scope IDs are not used in matching.
            /// </summary>
            public uint LocalScopeId;

            public uint LocalPort;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] RemoteAddress;

            public uint RemoteScopeId;

            public uint RemotePort;

            public uint State;

            /// <summary>
            /// The last field, so its offset depends on every field above being sized exactly.
            /// </summary>
            public uint OwningPid;
        }
    }
}
