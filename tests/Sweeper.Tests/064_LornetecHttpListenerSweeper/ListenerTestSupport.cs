using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Lornetec.HttpListener.Sweeper;

namespace Lornetec.Sweeper.Tests;

/// <summary>
/// The sweeper's HTTP listener on a free loopback port of the test's choosing, and a client for it.
/// </summary>
internal static class ListenerTestSupport
{
    public sealed class FixedPortProvider(int port) : IPortProvider
    {
        public int ResolvePort() => port;
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public static HttpClient Client(int port) => new() { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
}
