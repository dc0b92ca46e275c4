/*
 * Round-trips worker messages over a named pipe made by WorkerPipe: a failed task event with page
 * lists and refusals must arrive unchanged, a frame longer than the receiver's size limit must be
 * refused with InvalidDataException, and Sha256Hex must accept only lowercase hex digests.
 */
using Lornetec.Bind.Worker.Contracts;
using Xunit;

namespace Lornetec.Bind.Tests;

public class WireMessageTests
{
    [Fact]
    public async Task FailedEvent_CrossesThePipeIntact()
    {
        var name = WorkerPipe.NewName();
        // Accepting starts before connecting, so the server side is listening when the client
        // tries for up to ten seconds; the accept task is awaited only once the client is
        // connected.
        var accept = WorkerPipe.AcceptAsync(name, CancellationToken.None);
        using var client = await WorkerPipe.ConnectAsync(name, TimeSpan.FromSeconds(10), CancellationToken.None);
        using var server = await accept;

        var sent = new TaskEvent.Failed("t1", "pdf.encrypted", false, Pages: [2, 3], Refusals: [new PageRefusal(2, "ocr")]);
        await client.SendMessageAsync(WireMessage.Of(sent));
        var received = await server.ReceiveMessageAsync(WorkerPipe.MaxFrameBytes, CancellationToken.None);

        var failed = Assert.IsType<TaskEvent.Failed>(received.AsTaskEvent());
        Assert.Equal("t1", failed.TaskId);
        Assert.Equal("pdf.encrypted", failed.ErrorKey);
        Assert.Equal([2, 3], failed.Pages);
        Assert.Equal(new PageRefusal(2, "ocr"), Assert.Single(failed.Refusals!));
        // WireMessage.Of wrapped only the event, so the received message has no progress part and
        // its drain flag stays false.
        Assert.Null(received.Progress);
        Assert.False(received.Drain);
    }

    [Fact]
    public async Task OversizedFrame_IsRefused()
    {
        var name = WorkerPipe.NewName();
        var accept = WorkerPipe.AcceptAsync(name, CancellationToken.None);
        using var client = await WorkerPipe.ConnectAsync(name, TimeSpan.FromSeconds(10), CancellationToken.None);
        using var server = await accept;

        await client.SendMessageAsync(WireMessage.Of(new TaskEvent.Progress("t1", 1, 2)));

        // A limit of 8 bytes is smaller than the serialised progress event, so the receiver throws
        // rather than reading the frame.
        await Assert.ThrowsAsync<InvalidDataException>(() => server.ReceiveMessageAsync(8, CancellationToken.None));
    }

    [Fact]
    public void Sha256Hex_IsLowercaseAndValid()
    {
        var hash = Sha256Hex.Of("abc"u8);

        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", hash);
        Assert.True(Sha256Hex.IsValid(hash));
        // Only the lowercase form counts as valid; the same digest in upper case is refused.
        Assert.False(Sha256Hex.IsValid(hash.ToUpperInvariant()));
        Assert.Equal("pii:BA78", PiiScanOptions.WarmModel("ba78"));
    }
}
