using System.Buffers.Binary;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Lornetec.HttpListener.Common.SessionRouting;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Lornetec.Runner.Tests;

#pragma warning disable CA1416 // the routing classes are marked Windows-only; the parts used here run anywhere

// Session routing: the body framing on the pipe, and the listener relaying to a session's pipe. The
// "app" end is played by the test over a real named pipe; the session-ownership check is injected.
public class SessionRoutingTests
{
    /// <summary>
    /// Port 0 lets the system pick a free port; stopping the probe releases it for the listener
    /// under test.
    /// </summary>
    private static int FreeLoopbackPort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Frame layout: a 4-byte little-endian length, then the payload; the flush hands it to the
    /// peer at once.
    /// </summary>
    private static async Task WriteFrame(Stream stream, byte[] payload)
    {
        var header = new byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(header, payload.Length);
        await stream.WriteAsync(header);
        await stream.WriteAsync(payload);
        await stream.FlushAsync();
    }

    /// <summary>
    /// ReadExactlyAsync throws EndOfStreamException if the stream ends before the buffer is full.
    /// </summary>
    private static async Task<byte[]> ReadFrame(Stream stream)
    {
        var header = new byte[4];
        await stream.ReadExactlyAsync(header);
        var payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
        await stream.ReadExactlyAsync(payload);
        return payload;
    }

    [Fact]
    public async Task Body_frames_round_trip_in_chunks_and_end_at_the_terminator()
    {
        var pipe = new MemoryStream();
        int starts = 0;
        // The second argument counts how often the writer signals the start of the body.
        var writer = new NamedPipeWriter(pipe, _ => { starts++; return Task.CompletedTask; });
        // MaxChunk + 10 bytes cannot fit in one chunk, so this write becomes two frames: MaxChunk
        // bytes, then 10.
        var big = Enumerable.Range(0, NamedPipeWriter.MaxChunk + 10).Select(i => (byte)i).ToArray();

        await writer.WriteAsync(Encoding.UTF8.GetBytes("head-"));
        // An empty write adds no frame; the length check below counts only four prefixes.
        await writer.WriteAsync(ReadOnlyMemory<byte>.Empty);
        await writer.WriteAsync(big);
        await writer.Terminate(CancellationToken.None);
        // A second Terminate writes no second terminator.
        await writer.Terminate(CancellationToken.None);

        // Rewinds so the reader sees the frames from the start.
        pipe.Position = 0;
        var read = new MemoryStream();
        await new NamedPipeReader(pipe).CopyToAsync(read);

        // The start signal fires once, however many writes and terminations follow.
        Assert.Equal(1, starts);
        Assert.Equal(Encoding.UTF8.GetBytes("head-").Concat(big).ToArray(), read.ToArray());
        // "head-", two chunks for the big write, one terminator: 4 length prefixes in all.
        Assert.Equal(5 + big.Length + 4 * 4, pipe.Length);
    }

    [Fact]
    public async Task Empty_body_still_starts_once_and_reads_as_empty()
    {
        var pipe = new MemoryStream();
        int starts = 0;
        var writer = new NamedPipeWriter(pipe, _ => { starts++; return Task.CompletedTask; });

        // Terminating with nothing written still signals the start once and yields an empty body.
        await writer.Terminate(CancellationToken.None);
        pipe.Position = 0;

        Assert.Equal(1, starts);
        Assert.Equal(0, await new NamedPipeReader(pipe).ReadAsync(new byte[16]));
        // Any write after the terminator throws.
        Assert.Throws<InvalidOperationException>(() => writer.Write(new byte[1], 0, 1));
    }

    [Fact]
    public async Task Oversized_and_torn_frames_are_refused()
    {
        var oversized = new MemoryStream();
        var header = new byte[4];
        // A length of MaxChunk + 1 is refused from the header alone; no payload follows it.
        BinaryPrimitives.WriteInt32LittleEndian(header, NamedPipeWriter.MaxChunk + 1);
        oversized.Write(header);
        oversized.Position = 0;
        await Assert.ThrowsAsync<InvalidDataException>(async () => await new NamedPipeReader(oversized).ReadAsync(new byte[8]));

        var torn = new MemoryStream();
        // The header promises 10 bytes but only 3 follow, so the read ends early.
        BinaryPrimitives.WriteInt32LittleEndian(header, 10);
        torn.Write(header);
        torn.Write(new byte[3]);
        torn.Position = 0;
        await Assert.ThrowsAsync<EndOfStreamException>(async () => await new NamedPipeReader(torn).ReadAsync(new byte[8]));

        // A pipe that closes between frames just ends the body.
        Assert.Equal(0, await new NamedPipeReader(new MemoryStream()).ReadAsync(new byte[8]));
    }

    [Fact]
    public void Hop_by_hop_headers_are_recognised_in_any_case()
    {
        Assert.True(PipeHttpFraming.IsHopByHop("transfer-encoding"));
        Assert.True(PipeHttpFraming.IsHopByHop("Connection"));
        Assert.False(PipeHttpFraming.IsHopByHop("Content-Type"));
    }

    [Fact]
    public void A_request_without_a_tcp_peer_has_no_caller_session()
    {
        // A bare DefaultHttpContext has no connection addresses to look a session up by.
        Assert.Null(CallerSession.FromTcpTable(new DefaultHttpContext()));
    }

    [Fact]
    public void Listener_port_must_be_a_valid_tcp_port()
    {
        // 0 and 65536 lie just outside the TCP port range 1 to 65535.
        Assert.Throws<ArgumentOutOfRangeException>(() => new SessionRoutingListener(0, "Test"));
        Assert.Throws<ArgumentOutOfRangeException>(() => new SessionRoutingListener(65536, "Test"));
    }

    [Fact]
    public async Task Requests_are_relayed_to_the_callers_session_pipe_and_ping_is_answered_locally()
    {
        int port = FreeLoopbackPort();
        string pipeName = "lornetec-test-" + Guid.NewGuid().ToString("N");
        // Caller and server session are both 5 and pipe names are made per session, so requests go
        // to pipeName + "_5".
        using var listener = new SessionRoutingListener(port, "TestProduct",
            callerSession: _ => 5u, pipeName: session => pipeName + "_" + session, serverSession: _ => 5u);

        // The pipe exists before the request is sent; one instance is enough for one relayed
        // request.
        var server = new NamedPipeServerStream(pipeName + "_5", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var app = Task.Run(async () =>
        {
            await using (server)
            {
                await server.WaitForConnectionAsync();
                // Order on the pipe: the app's greeting frame, then the request head as JSON, then
                // the body frames up to the terminator.
                await WriteFrame(server, Encoding.UTF8.GetBytes("lornetec-http/1"));
                using var head = JsonDocument.Parse(await ReadFrame(server));
                string body = await new StreamReader(new NamedPipeReader(server)).ReadToEndAsync();

                // The response head gives the status and headers as name/value pairs; the body
                // follows as frames.
                await WriteFrame(server, JsonSerializer.SerializeToUtf8Bytes(new
                {
                    status = 201,
                    headers = new[] { new[] { "X-App", "yes" }, new[] { "Content-Type", "text/plain" } },
                }));
                var writer = new NamedPipeWriter(server, null);
                await writer.WriteAsync(Encoding.UTF8.GetBytes("echo:" + body));
                await writer.Terminate(CancellationToken.None);
                // queryString carries its own "?", giving "POST /api/items?q=1".
                return head.RootElement.GetProperty("method").GetString() + " "
                    + head.RootElement.GetProperty("path").GetString()
                    + head.RootElement.GetProperty("queryString").GetString();
            }
        });

        Assert.True(listener.Run().Success);
        Assert.True(SessionRoutingListener.IsServing(port, "TestProduct", TimeSpan.FromSeconds(5)));
        // IsServing answers true only for the product name the listener was started with.
        Assert.False(SessionRoutingListener.IsServing(port, "OtherProduct", TimeSpan.FromSeconds(5)));

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        using var response = await http.PostAsync($"http://localhost:{port}/api/items?q=1", new StringContent("hello"));

        // The app's status 201 comes back as 201 Created.
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.Equal("yes", response.Headers.GetValues("X-App").Single());
        Assert.Equal("echo:hello", await response.Content.ReadAsStringAsync());
        Assert.Equal("POST /api/items?q=1", await app);
    }

    [Fact]
    public async Task An_app_that_closes_its_pipe_before_answering_gets_a_502_from_the_listener()
    {
        int port = FreeLoopbackPort();
        string pipeName = "lornetec-test-" + Guid.NewGuid().ToString("N");
        using var listener = new SessionRoutingListener(port, "TestProduct",
            callerSession: _ => 5u, pipeName: session => pipeName + "_" + session, serverSession: _ => 5u);

        var server = new NamedPipeServerStream(pipeName + "_5", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var app = Task.Run(async () =>
        {
            await using (server)
            {
                await server.WaitForConnectionAsync();
                await WriteFrame(server, Encoding.UTF8.GetBytes("lornetec-http/1"));
                await ReadFrame(server);
                await new StreamReader(new NamedPipeReader(server)).ReadToEndAsync();
                // closes the pipe without sending a response head
            }
        });

        Assert.True(listener.Run().Success);
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        using var response = await http.GetAsync($"http://localhost:{port}/api/items");

        Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
        // This header marks the 502 as coming from the listener, not from an app.
        Assert.Equal("service", response.Headers.GetValues(SessionPipeProxy.ListenerHeader).Single());
        await app;
    }

    [Fact]
    public async Task A_session_without_a_running_app_gets_a_502_from_the_listener()
    {
        int port = FreeLoopbackPort();
        using var listener = new SessionRoutingListener(port, "TestProduct",
            callerSession: _ => 9u, pipeName: _ => "lornetec-test-missing-" + Guid.NewGuid().ToString("N"), serverSession: _ => 9u);
        Assert.True(listener.Run().Success);

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        using var response = await http.GetAsync($"http://localhost:{port}/anything");

        Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
        Assert.Equal("service", response.Headers.GetValues(SessionPipeProxy.ListenerHeader).Single());
    }
}
