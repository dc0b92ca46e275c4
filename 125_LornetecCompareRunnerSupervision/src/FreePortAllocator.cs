namespace Lornetec.CompareRunner.Supervision;

using System.Net;
using System.Net.Sockets;

// Hands out loopback ports for the workers. These get bound by child processes that the
// master spawns later, so we can't keep the sockets open; listen on port 0, read back the
// port the OS picked, then close it, and the worker listens on it a moment later. Since
// the rasterize workers take a fixed port, the parent process has to pick the
// ports — and it wants several different ports at once if there are multiple workers.
/// <summary>
/// Allocates free TCP ports on a loopback-style IP address so child processes can bind them later.
/// </summary>
public static class FreePortAllocator
{
    /// <summary>
    /// Returns a free TCP port on <paramref name="address"/> at this snapshot in time.
    /// There is no reservation.
    /// </summary>
    /// <param name="address">Loopback or other IP address to bind the probe socket on.</param>
    /// <remarks>
    /// This finds a port that nobody has reserved yet, but does not reserve it for you. So if
    /// you come up with a port number from here and go to then make your own socket listening
    /// on that port, it may very well be claimed by another process in the meantime. Good luck!
    /// </remarks>
    public static int Reserve(IPAddress address)
    {
        // A single port is just the batch case with a count of one, so it goes through the same
        // probe-and-release path.
        return ReserveMany(address, 1)[0];
    }

    /// <summary>
    /// Returns <paramref name="count"/> distinct free ports, each currently free at allocation time.
    /// </summary>
    /// <param name="address">Loopback or other IP address to bind probe sockets on.</param>
    /// <param name="count">How many ports to return; must be non-negative.</param>
    public static int[] ReserveMany(IPAddress address, int count)
    {
        // A negative count would fail later at the array allocation, so reject it here with an
        // argument error.
        ArgumentOutOfRangeException.ThrowIfNegative(count);

        if (count == 0)
        {
            return [];
        }

        // Array slots stay null until their listener is created, which is why the cleanup below
        // skips nulls when a Start fails partway.
        TcpListener[] listeners = new TcpListener[count];
        try
        {
            for (var i = 0; i < count; i++)
            {
                // Keep every listener open until all ports are read, so the same port is not
                // handed out twice.
                listeners[i] = new TcpListener(address, port: 0);
                listeners[i].Start();
            }

            // The OS assigns the real port at Start, so each port is read back while all listeners
            // are still bound; two open listeners never share a port.
            return listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
        }
        finally
        {
            // Every probe socket is released whether or not the read succeeded, because the ports
            // are meant to be bound by the worker afterwards and nothing keeps them reserved.
            foreach (TcpListener? listener in listeners)
            {
                listener?.Stop();
            }
        }
    }
}
