using System.IO.Pipes;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Pipes;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Xunit;

namespace Lornetec.Runner.Tests;

public class DesktopPipeTests
{
    /// <summary>
    /// Public, with a parameterless constructor and settable properties, so the JSON serializer can
    /// rebuild it on the other end.
    /// </summary>
    public sealed class Note
    {
        public string Text { get; set; } = "";
        public int Number { get; set; }
    }

    [Fact]
    public async Task Client_and_server_exchange_length_prefixed_json_over_named_pipes()
    {
        using var server = ServerPipe.CreateNamedPipe();
        using var client = new ClientPipe(server.ServerPipeIdentifier);

        // The server reads on the synchronous path, the client writes on the async one: both share the wire format.
        var serverSide = Task.Run(() =>
        {
            var note = server.Receive<Note>();
            server.Send(new Note { Text = note.Text + "!", Number = note.Number + 1 });
        });

        // The non-ASCII characters make the encoded byte count differ from the character count,
        // which the length prefix has to get right.
        await client.SendAsync(new Note { Text = "héllo ✓", Number = 41 });
        var reply = await client.ReceiveAsync<Note>(CancellationToken.None);
        await serverSide.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal("héllo ✓!", reply.Text);
        Assert.Equal(42, reply.Number);
    }

    private static (NamedPipeClientStream toServer, NamedPipeClientStream fromServer) ConnectRaw(ServerPipe server)
    {
        // The identifier is "server-out,server-in": the client reads from the first name and
        // writes to the second.
        string[] ids = server.ServerPipeIdentifier.Split(',');
        var toServer = new NamedPipeClientStream(".", ids[1], PipeDirection.Out, PipeOptions.Asynchronous);
        var fromServer = new NamedPipeClientStream(".", ids[0], PipeDirection.In, PipeOptions.Asynchronous);
        toServer.Connect(5000);
        fromServer.Connect(5000);
        return (toServer, fromServer);
    }

    [Fact]
    public async Task Negative_length_prefix_is_rejected()
    {
        using var server = ServerPipe.CreateNamedPipe();
        var (toServer, fromServer) = ConnectRaw(server);
        using (toServer)
        using (fromServer)
        {
            // BitConverter uses the machine's byte order; -1 is no valid length.
            toServer.Write(BitConverter.GetBytes(-1));
            toServer.Flush();

            await Assert.ThrowsAsync<WorkerCommunicationException>(() => server.ReceiveAsync<Note>(CancellationToken.None));
        }
    }

    [Fact]
    public async Task Message_cut_short_by_the_other_end_closing_is_an_error()
    {
        using var server = ServerPipe.CreateNamedPipe();
        var (toServer, fromServer) = ConnectRaw(server);
        using (fromServer)
        {
            // The prefix promises 10 bytes, only 3 are sent before the writing end is disposed, so
            // the read must fail, not yield partial JSON.
            toServer.Write(BitConverter.GetBytes(10));
            toServer.Write(new byte[] { (byte)'{', (byte)'}', (byte)' ' });
            toServer.Flush();
            toServer.Dispose();

            await Assert.ThrowsAsync<WorkerCommunicationException>(() => server.ReceiveRawAsync(CancellationToken.None));
        }
    }

    [Theory]
    [InlineData("only-one")]
    [InlineData("a,b,c")]
    [InlineData("a,")]
    public void Client_rejects_identifiers_that_are_not_two_names(string identifier)
    {
        // Exactly two non-empty names, separated by one comma, are accepted.
        Assert.Throws<ArgumentException>(() => new ClientPipe(identifier));
    }

    [Fact]
    public void Client_without_a_server_reports_the_pipe_closed()
    {
        using var client = new ClientPipe($"Lornetec.Test.{Guid.NewGuid():N},Lornetec.Test.{Guid.NewGuid():N}");

        // With no server pipe present, the failure surfaces at Send, not in the constructor.
        Assert.Throws<LornetecPipeClosedException>(() => client.Send(new Note()));
    }

    [Fact]
    public void Client_whose_receive_pipe_was_missing_connects_on_the_next_send()
    {
        string toServer = $"Lornetec.Test.{Guid.NewGuid():N}", fromServer = $"Lornetec.Test.{Guid.NewGuid():N}";
        using var serverIn = new NamedPipeServerStream(toServer, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        using var client = new ClientPipe(fromServer + "," + toServer);

        // The send stream connects, the receive stream finds no server yet.
        Assert.Throws<LornetecPipeClosedException>(() => client.Send(new Note()));

        using var serverOut = new NamedPipeServerStream(fromServer, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        client.Send(new Note { Number = 7 });
        // The server side waits for the client connection before reading the 4-byte length.
        serverIn.WaitForConnection();
        var length = new byte[4];
        serverIn.ReadExactly(length);
        Assert.True(BitConverter.ToInt32(length) > 0);
    }

    [Fact]
    public void Only_timeouts_with_the_orleans_phrase_and_known_orleans_failures_are_transient()
    {
        // Both the exception type and the phrase "did not arrive on time" are needed; a plain
        // timeout message is not enough.
        Assert.True(OrleansTransientExceptions.IsTransient(new TimeoutException("Response did not arrive on time in 00:00:30")));
        Assert.False(OrleansTransientExceptions.IsTransient(new TimeoutException("The operation has timed out.")));
        Assert.False(OrleansTransientExceptions.IsTransient(new InvalidOperationException("did not arrive on time")));
    }

    [Fact]
    public void Aggregate_is_transient_only_when_non_empty_and_every_inner_is_transient()
    {
        var transient = new TimeoutException("did not arrive on time");

        // An empty aggregate holds no transient failure, so it is not transient.
        Assert.False(OrleansTransientExceptions.IsTransient(new AggregateException()));
        // Nested aggregates are checked inner by inner; one non-transient inner makes the whole
        // aggregate non-transient.
        Assert.True(OrleansTransientExceptions.IsTransient(new AggregateException(transient, new AggregateException(transient))));
        Assert.False(OrleansTransientExceptions.IsTransient(new AggregateException(transient, new IOException("disk"))));
    }

    [Fact]
    public void TrySuppress_marks_only_transient_failures_observed()
    {
        var transient = new UnobservedTaskExceptionEventArgs(new AggregateException(new TimeoutException("did not arrive on time")));
        var real = new UnobservedTaskExceptionEventArgs(new AggregateException(new IOException("disk")));

        // Observed is set only when the failure is transient; real failures stay unobserved.
        Assert.True(OrleansTransientExceptions.TrySuppress(transient));
        Assert.True(transient.Observed);
        Assert.False(OrleansTransientExceptions.TrySuppress(real));
        Assert.False(real.Observed);
    }
}
