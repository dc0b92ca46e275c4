/*
 * Finds which local process owns a TCP connection, given the IP address and port of one end, by
 * reading the system's TCP tables with owning process IDs through iphlpapi.dll. FindOwningPid
 * picks the IPv4 or IPv6 table by address family, lists its rows, and returns the PID of the first
 * row whose local address and port equal the given endpoint. Each list method calls
 * GetExtendedTcpTable twice: first to learn the buffer size, then to fill an unmanaged buffer. It
 * then walks the rows, converts each port to host order and frees the buffer. Unsupported
 * families, API errors and missing rows all give null rather than an exception.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Lornetec.HttpListener.CompareTool
{
    public static class TcpConnectionOwnerResolver
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Laid out field for field like the native IPv4 row with owner PID: six 32-bit values.
        /// Marshal.SizeOf therefore gives 24 bytes, and rows can be read one after another from the
        /// table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TcpRowOwnerPid
        {
            public uint State;
            /// <summary>
            /// Holds the four address bytes in the order they sit in memory, not as a host-order
            /// number.
            /// </summary>
            public uint LocalAddress;
            /// <summary>
            /// Only the low 16 bits carry the port, and they are in network byte order.
            /// </summary>
            public uint LocalPort;
            public uint RemoteAddress;
            public uint RemotePort;
            public uint OwningPid;
        }

        /// <summary>
        /// With a null buffer the call only reports the size needed in dwOutBufLen; with a large
        /// enough buffer it fills it and returns 0. The ipVersion argument receives the
        /// AddressFamily value cast to int.
        /// </summary>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern uint GetExtendedTcpTable(
            nint pTcpTable,
            ref int dwOutBufLen,
            bool sort,
            int ipVersion,
            int TcpTableClass,
            uint reserved
        );

        public static uint? FindOwningPid(IPAddress clientIp, int clientPort)
        {
            switch (clientIp.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    {
                        // This is compared with the host-order ports produced by
                        // ListV4TcpConnections; the cast keeps the low 16 bits of the given value.
                        var portInNetworkOrder = (ushort)clientPort;
                        var uintAddr = BitConverter.ToUInt32(clientIp.GetAddressBytes(), 0);

                        // Rows are matched on their local end, so the result is the process whose
                        // socket is bound to the given address and port on this machine.
                        var conn = ListV4TcpConnections()
                            .FirstOrDefault(conn => conn.LocalAddress == uintAddr && conn.LocalPort == portInNetworkOrder);

                        // FirstOrDefault on a list of structs returns a zeroed row when nothing
                        // matches, so an OwningPid of 0 is read as not found. A real row owned by
                        // PID 0 also gives null.
                        if (conn.OwningPid != 0)
                        {
                            return conn.OwningPid;
                        } // else
                        return null;
                    }
                case AddressFamily.InterNetworkV6:
                    {
                        var portInNetworkOrder = (ushort)clientPort;
                        var bytes = clientIp.GetAddressBytes();

                        // SequenceEqual compares the 16 address bytes by content, since each row
                        // holds its own array.
                        var conn = ListV6TcpConnections()
                            .FirstOrDefault(conn => conn.LocalAddress.SequenceEqual(bytes) && conn.LocalPort == portInNetworkOrder);

                        if (conn.OwningPid != 0)
                        {
                            return conn.OwningPid;
                        } // else

                        return null;
                    }
                // Only the IPv4 and IPv6 tables are read; any other family is logged and gives
                // null.
                default:
                    logger.Warn($"Unsupported address family {clientIp.AddressFamily} for {clientIp}:{clientPort}");
                    return null;
            }
        }

        private static List<TcpV4Connection> ListV4TcpConnections()
        {
            // Asks for connection rows with owning PIDs, the table class whose rows have the
            // TcpRowOwnerPid layout.
            const int TCP_TABLE_OWNER_PID_CONNECTIONS = 4;
            var result = new List<TcpV4Connection>();
            int buffSize = 0;

            // This is the sizing call: its return value is ignored, and only buffSize, set to the
            // bytes needed, is used.
            GetExtendedTcpTable(
                IntPtr.Zero,
                ref buffSize,
                false,
                (int)AddressFamily.InterNetwork,
                TCP_TABLE_OWNER_PID_CONNECTIONS,
                0
            );

            // The buffer is unmanaged, so the finally below frees it on every path, including the
            // early return after a failed call.
            IntPtr tcpTablePtr = Marshal.AllocHGlobal(buffSize);
            try
            {
                uint ret = GetExtendedTcpTable(
                    tcpTablePtr,
                    ref buffSize,
                    false,
                    (int)AddressFamily.InterNetwork,
                    TCP_TABLE_OWNER_PID_CONNECTIONS,
                    0
                );

                // Any nonzero result is logged and gives an empty list, so the caller sees no
                // match rather than an exception.
                if (ret != 0)
                {
                    logger.Warn($"GetExtendedTcpTable failed with error {ret}");
                    return result;
                }

                // The table starts with a 32-bit row count, and the rows follow it back to back.
                int tableRows = Marshal.ReadInt32(tcpTablePtr);
                IntPtr rowPtr = tcpTablePtr + 4; // after DWORD dwNumEntries
                // Each row is 24 bytes for this layout, and the pointer advances by this amount on
                // each pass of the loop.
                int rowSize = Marshal.SizeOf<TcpRowOwnerPid>();

                for (int i = 0; i < tableRows; i++)
                {
                    // Each row is copied out of the buffer, so the list stays valid after the
                    // buffer is freed.
                    var row = Marshal.PtrToStructure<TcpRowOwnerPid>(rowPtr);

                    // Ports are in network byte order (big-endian low 16 bits)
                    ushort lp = (ushort)IPAddress.NetworkToHostOrder((short)(row.LocalPort & 0xFFFF));

                    // The port conversion just above works like this for port 8080 (0x1F90): the
                    // network-order bytes 1F 90 read as 0x901F on a little-endian host, and
                    // swapping them gives 0x1F90 again.
                    result.Add(new TcpV4Connection(
                        row.LocalAddress,
                        lp,
                        row.OwningPid));

                    rowPtr += rowSize;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(tcpTablePtr);
            }

            return result;
        }

        /// <summary>
        /// Matches the native IPv6 row with owner PID. Both 16-byte arrays are marshalled inline,
        /// which makes each row 56 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TcpRow6OwnerPid
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] LocalAddress;

            public uint LocalScopeId;
            public uint LocalPort;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] RemoteAddress;
            public uint RemoteScopeId;
            public uint RemotePort;
            public uint State;
            public uint OwningPid;
        }

        private static List<TcpV6Connection> ListV6TcpConnections()
        {
            // Same two-call pattern as ListV4TcpConnections, with the IPv6 family and row layout.
            const int TCP_TABLE_OWNER_PID_CONNECTIONS = 4;
            var result = new List<TcpV6Connection>();
            int buffSize = 0;

            GetExtendedTcpTable(
                IntPtr.Zero,
                ref buffSize,
                false,
                (int)AddressFamily.InterNetworkV6,
                TCP_TABLE_OWNER_PID_CONNECTIONS,
                0
            );

            IntPtr tcpTablePtr = Marshal.AllocHGlobal(buffSize);
            try
            {
                uint ret = GetExtendedTcpTable(
                    tcpTablePtr,
                    ref buffSize,
                    false,
                    (int)AddressFamily.InterNetworkV6,  // Filter: IPv6
                    TCP_TABLE_OWNER_PID_CONNECTIONS,
                    0
                );

                if (ret != 0)
                {
                    logger.Warn($"GetExtendedTcpTable (IPv6) failed with error {ret}");
                    return result;
                }

                // The count comes first and the rows follow it, as in the IPv4 table.
                int tableRows = Marshal.ReadInt32(tcpTablePtr);
                IntPtr rowPtr = tcpTablePtr + 4;
                int rowSize = Marshal.SizeOf<TcpRow6OwnerPid>();

                for (int i = 0; i < tableRows; i++)
                {
                    // The address arrays are new managed arrays created for each row, so they
                    // outlive the freed buffer.
                    var row = Marshal.PtrToStructure<TcpRow6OwnerPid>(rowPtr);
                    // Same low-16-bit network-to-host port conversion as in the IPv4 list.
                    ushort lp = (ushort)IPAddress.NetworkToHostOrder((short)(row.LocalPort & 0xFFFF));

                    result.Add(new TcpV6Connection(
                        row.LocalAddress,
                        lp,
                        row.OwningPid));

                    rowPtr += rowSize;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(tcpTablePtr);
            }

            return result;
        }

        /// <summary>
        /// Value type holding the three fields the lookup uses from one IPv4 row; its equality,
        /// hashing, ToString and Deconstruct members all work on those three fields.
        /// </summary>
        private struct TcpV4Connection : IEquatable<TcpV4Connection>
        {
            public TcpV4Connection(uint localAddress, ushort localPort, uint owningPid)
            {
                LocalAddress = localAddress;
                LocalPort = localPort;
                OwningPid = owningPid;
            }

            public uint LocalAddress { get; set; }

            public ushort LocalPort { get; set; }

            public uint OwningPid { get; set; }

            /// <summary>
            /// Produces text such as TcpConnectionInfo { LocalAddr = 16777343, LocalPort = 8080,
            /// OwningPid = 1234 }, with the address shown as the raw uint.
            /// </summary>
            public override readonly string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("TcpConnectionInfo");
                sb.Append(" { ");
                // PrintMembers always returns true, so a space always comes before the closing
                // brace.
                if (PrintMembers(sb))
                {
                    sb.Append(' ');
                }
                sb.Append('}');
                return sb.ToString();
            }

            readonly bool PrintMembers(StringBuilder builder)
            {
                builder.Append("LocalAddr = ");
                builder.Append(LocalAddress.ToString());
                builder.Append(", LocalPort = ");
                builder.Append(LocalPort.ToString());
                builder.Append(", OwningPid = ");
                builder.Append(OwningPid.ToString());
                return true;
            }

            public static bool operator !=(TcpV4Connection left, TcpV4Connection right)
            {
                return !(left == right);
            }

            public static bool operator ==(TcpV4Connection left, TcpV4Connection right)
            {
                return left.Equals(right);
            }

            public override readonly int GetHashCode()
            {
                // Combines the three field hashes in a fixed order, multiplying the running value
                // by the same constant before each addition.
                return ((EqualityComparer<uint>.Default.GetHashCode(LocalAddress) * -1521134295) + EqualityComparer<ushort>.Default.GetHashCode(LocalPort)) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(OwningPid);
            }

            public override readonly bool Equals(object obj)
            {
                return obj is TcpV4Connection info && Equals(info);
            }

            public readonly bool Equals(TcpV4Connection other)
            {
                // Two rows are equal only when address, port and PID all match.
                return EqualityComparer<uint>.Default.Equals(LocalAddress, other.LocalAddress) && EqualityComparer<ushort>.Default.Equals(LocalPort, other.LocalPort) && EqualityComparer<uint>.Default.Equals(OwningPid, other.OwningPid);
            }

            /// <summary>
            /// Lets a caller unpack a row as address, port and PID in one statement.
            /// </summary>
            public readonly void Deconstruct(out uint localAddress, out ushort localPort, out uint owningPid)
            {
                localAddress = LocalAddress;
                localPort = LocalPort;
                owningPid = OwningPid;
            }
        }

        /// <summary>
        /// Same shape as TcpV4Connection, for IPv6 rows, holding the address as a 16-byte array.
        /// </summary>
        private struct TcpV6Connection : IEquatable<TcpV6Connection>
        {
            public TcpV6Connection(byte[] localAddress, ushort localPort, uint owningPid)
            {
                LocalAddress = localAddress;
                LocalPort = localPort;
                OwningPid = owningPid;
            }

            public byte[] LocalAddress { get; set; }

            public ushort LocalPort { get; set; }

            public uint OwningPid { get; set; }

            /// <summary>
            /// Same format as TcpV4Connection.ToString, under the Tcp6ConnectionInfo name.
            /// </summary>
            public override readonly string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Tcp6ConnectionInfo");
                sb.Append(" { ");
                if (PrintMembers(sb))
                {
                    sb.Append(' ');
                }
                sb.Append('}');
                return sb.ToString();
            }

            readonly bool PrintMembers(StringBuilder builder)
            {
                builder.Append("LocalAddr = ");
                builder.Append(LocalAddress);
                builder.Append(", LocalPort = ");
                builder.Append(LocalPort.ToString());
                builder.Append(", OwningPid = ");
                builder.Append(OwningPid.ToString());
                return true;
            }

            public static bool operator !=(TcpV6Connection left, TcpV6Connection right)
            {
                return !(left == right);
            }

            public static bool operator ==(TcpV6Connection left, TcpV6Connection right)
            {
                return left.Equals(right);
            }

            public override readonly int GetHashCode()
            {
                return ((EqualityComparer<byte[]>.Default.GetHashCode(LocalAddress) * -1521134295) + EqualityComparer<ushort>.Default.GetHashCode(LocalPort)) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(OwningPid);
            }

            public override readonly bool Equals(object obj)
            {
                return obj is TcpV6Connection info && Equals(info);
            }

            public readonly bool Equals(TcpV6Connection other)
            {
                return EqualityComparer<byte[]>.Default.Equals(LocalAddress, other.LocalAddress) && EqualityComparer<ushort>.Default.Equals(LocalPort, other.LocalPort) && EqualityComparer<uint>.Default.Equals(OwningPid, other.OwningPid);
            }

            /// <summary>
            /// Unpacks a row into address array, port and PID, matching the constructor's parameter
            /// order.
            /// </summary>
            public readonly void Deconstruct(out byte[] localAddress, out ushort localPort, out uint owningPid)
            {
                localAddress = LocalAddress;
                localPort = LocalPort;
                owningPid = OwningPid;
            }
        }
    }
}
