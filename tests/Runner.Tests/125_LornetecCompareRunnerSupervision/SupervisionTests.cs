/*
 * Pairs the supervisor side with the child side inside one test process. ReserveWatchdog returns a
 * token bound to a payload task. WatchdogPipe then reads that payload through the token, or Start
 * launches a child with it. Every test reserves a token before use, and the supervisor's Dispose
 * ends both the pipe and any running children. The last test checks FreePortAllocator on its own.
 */
using System.Diagnostics;
using System.Net;
using Lornetec.CompareRunner.Supervision;
using Xunit;

namespace Lornetec.Runner.Tests;

// These run the POSIX path (pipe watchdog + memory poller) that ChildSupervisor picks off Windows.
public class SupervisionTests
{
    /// <summary>
    /// Wraps the bytes in an already-completed task, the form ReserveWatchdog takes for a payload.
    /// </summary>
    private static Task<ReadOnlyMemory<byte>> Payload(params byte[] bytes) => Task.FromResult<ReadOnlyMemory<byte>>(bytes);

    [Fact]
    public async Task Child_receives_the_payload_and_sees_end_of_stream_when_the_supervisor_goes()
    {
        // A memory limit of ulong.MaxValue keeps the memory poller from killing anything.
        IChildSupervisor supervisor = ChildSupervisor.Create(ulong.MaxValue);
        string token = supervisor.ReserveWatchdog(Payload(1, 2, 3));

        (var pipe, byte[] payload) = await WatchdogPipe.ReceiveInitialPayloadAsync(token, TimeSpan.FromSeconds(5), 1024);
        Assert.Equal(new byte[] { 1, 2, 3 }, payload);

        // The 200 ms wait shows the close task stays pending while the supervisor is alive.
        Task<Exception?> closed = WatchdogPipe.WaitForCloseAsync(pipe);
        await Task.Delay(200);
        Assert.False(closed.IsCompleted);

        supervisor.Dispose();
        // A null result means the pipe reached end of stream without an error.
        Assert.Null(await closed.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task Payload_longer_than_the_child_allows_is_rejected()
    {
        using IChildSupervisor supervisor = ChildSupervisor.Create(ulong.MaxValue);
        string token = supervisor.ReserveWatchdog(Payload(1, 2, 3));

        // The last argument caps the payload at 2 bytes, below the 3 reserved, so the read throws.
        await Assert.ThrowsAsync<InvalidDataException>(() => WatchdogPipe.ReceiveInitialPayloadAsync(token, TimeSpan.FromSeconds(5), 2));
    }

    [Fact]
    public async Task Child_is_not_left_waiting_when_the_payload_fails()
    {
        using IChildSupervisor supervisor = ChildSupervisor.Create(ulong.MaxValue);
        string token = supervisor.ReserveWatchdog(Task.FromException<ReadOnlyMemory<byte>>(new InvalidOperationException("no payload")));

        // The 2 s timeout bounds the child's wait; when the payload task fails the receive must
        // fault rather than hang.
        Task receive = WatchdogPipe.ReceiveInitialPayloadAsync(token, TimeSpan.FromSeconds(2), 1024);

        // The 10 s delay only stops a hung receive from holding the test.
        await Task.WhenAny(receive, Task.Delay(TimeSpan.FromSeconds(10)));
        Assert.True(receive.IsFaulted);
    }

    [Fact]
    public void Start_needs_a_reserved_token_and_each_token_starts_one_child()
    {
        using IChildSupervisor supervisor = ChildSupervisor.Create(ulong.MaxValue);
        Assert.Throws<InvalidOperationException>(() => supervisor.Start("/bin/sleep", "/", ["1"], "never-reserved"));

        string token = supervisor.ReserveWatchdog(Payload());
        supervisor.Start("/bin/sleep", "/", ["1"], token);
        // A token is used up by its first Start, so a second Start with it throws.
        Assert.Throws<InvalidOperationException>(() => supervisor.Start("/bin/sleep", "/", ["1"], token));
    }

    [Fact]
    public void Child_over_the_memory_cap_is_killed_by_the_poller()
    {
        using IChildSupervisor supervisor = ChildSupervisor.Create(memoryLimit: 1);
        string token = supervisor.ReserveWatchdog(Payload());
        Process child = supervisor.Start("/bin/sleep", "/", ["30"], token);

        // The poll runs every two seconds; sleep would otherwise run for 30.
        Assert.True(child.WaitForExit(10_000));
    }

    [Fact]
    public void Disposing_the_supervisor_ends_children_that_do_not_exit_on_their_own()
    {
        IChildSupervisor supervisor = ChildSupervisor.Create(ulong.MaxValue);
        string token = supervisor.ReserveWatchdog(Payload());
        Process child = supervisor.Start("/bin/sleep", "/", ["60"], token);
        int pid = child.Id;

        var watch = Stopwatch.StartNew();
        supervisor.Dispose();

        // sleep ignores the watchdog, so it is killed after the grace period.
        Assert.InRange(watch.Elapsed, TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(7));
        // On Linux, /proc/pid disappears once the process is reaped, and state Z in its stat file
        // means it has died but is not yet reaped; either counts as ended.
        Assert.True(SpinWait.SpinUntil(() => !Directory.Exists($"/proc/{pid}") || File.ReadAllText($"/proc/{pid}/stat").Contains(") Z "), 3000));
    }

    [Fact]
    public void Free_ports_are_distinct_and_count_must_not_be_negative()
    {
        int[] ports = FreePortAllocator.ReserveMany(IPAddress.Loopback, 3);

        Assert.Equal(3, ports.Distinct().Count());
        Assert.All(ports, p => Assert.InRange(p, 1, 65535));
        // A count of zero gives an empty array; only a negative count throws.
        Assert.Empty(FreePortAllocator.ReserveMany(IPAddress.Loopback, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => FreePortAllocator.ReserveMany(IPAddress.Loopback, -1));
    }
}
