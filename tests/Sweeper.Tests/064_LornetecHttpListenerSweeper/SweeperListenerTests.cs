/*
 * Starts a real SweeperListener on a loopback port and talks to it with HttpClient. Run must
 * report success before any request is made. The responses for ping, file-type support, health and
 * unknown routes are checked as JSON or as text. Further tests cover a second Run, a port that is
 * already taken, and Dispose stopping the listener.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Sweeper;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lornetec.Sweeper.Tests.ListenerTestSupport;

namespace Lornetec.Sweeper.Tests;

public class SweeperListenerTests
{
    /// <summary>
    /// The port is fixed through FixedPortProvider, and the host version 9.9.9 is what the health
    /// route reports.
    /// </summary>
    private static SweeperListener CreateListener(int port) =>
        new(new FixedPortProvider(port),
            new EnvironmentPipeNameProvider(SweeperServicePipeConfig.Instance),
            hostAppInfo: new HostAppInfo("9.9.9", "test"));

    [Fact]
    public async Task Run_AnswersPingAndSupportedFileTypeFromTheEngine()
    {
        // FreePort binds port 0, reads the port it was given and releases it for the listener to
        // take.
        var port = FreePort();
        using var listener = CreateListener(port);

        var response = listener.Run();
        // ErrorMessage is shown if Run fails.
        Assert.True(response.Success, response.ErrorMessage);
        Assert.True(response.IsRunning);

        using var client = Client(port);
        var ping = JObject.Parse(await client.GetStringAsync("ping"));
        Assert.Equal("desktop", (string)ping["mode"]);

        // Support is decided from the file name: a .docx is supported, a .txt is not.
        var docx = JObject.Parse(await client.GetStringAsync("metadata/v1/file-type/supported?fileName=report.docx"));
        Assert.True((bool)docx["isSupported"]);

        var text = JObject.Parse(await client.GetStringAsync("metadata/v1/file-type/supported?fileName=notes.txt"));
        Assert.False((bool)text["isSupported"]);
    }

    [Fact]
    public async Task FileTypeCheck_WithoutFileName_IsBadRequest()
    {
        var port = FreePort();
        using var listener = CreateListener(port);
        Assert.True(listener.Run().Success);

        using var client = Client(port);
        // The fileName query parameter is left out entirely.
        var response = await client.GetAsync("metadata/v1/file-type/supported");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task UnknownPath_GetsPlainNotFoundText()
    {
        var port = FreePort();
        using var listener = CreateListener(port);
        Assert.True(listener.Run().Success);

        using var client = Client(port);
        var response = await client.GetAsync("no/such/route");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        // The not-found body is plain text, not JSON.
        Assert.Equal("The requested resource was not found.", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Health_WithFixedPipeProvider_IsHealthyAndReportsHostVersion()
    {
        var port = FreePort();
        using var listener = CreateListener(port);
        Assert.True(listener.Run().Success);

        using var client = Client(port);
        var health = JObject.Parse(await client.GetStringAsync("health/v1/status"));

        Assert.Equal("healthy", (string)health["status"]);
        Assert.Equal("9.9.9", (string)health["version"]);
    }

    [Fact]
    public async Task Run_Twice_KeepsTheFirstHost()
    {
        var port = FreePort();
        using var listener = CreateListener(port);
        Assert.True(listener.Run().Success);

        // A second Run on a running listener still succeeds, and the first host keeps answering.
        var second = listener.Run();

        Assert.True(second.Success);
        Assert.True(second.IsRunning);
        using var client = Client(port);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("ping")).StatusCode);
    }

    [Fact]
    public void Run_OnPortAlreadyInUse_ReportsError()
    {
        // Port 0 again. The occupant keeps the port bound so Run cannot take it, and it is stopped
        // in finally even if an assertion fails.
        var occupant = new TcpListener(IPAddress.Loopback, 0);
        occupant.Start();
        try
        {
            var port = ((IPEndPoint)occupant.LocalEndpoint).Port;
            using var listener = CreateListener(port);

            var response = listener.Run();

            Assert.False(response.Success);
            Assert.False(response.IsRunning);
        }
        finally
        {
            occupant.Stop();
        }
    }

    [Fact]
    public async Task Dispose_StopsTheListener()
    {
        var port = FreePort();
        // No using here, because the test disposes explicitly and then expects the connection to
        // fail.
        var listener = CreateListener(port);
        Assert.True(listener.Run().Success);

        listener.Dispose();

        using var client = Client(port);
        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync("ping"));
    }
}
