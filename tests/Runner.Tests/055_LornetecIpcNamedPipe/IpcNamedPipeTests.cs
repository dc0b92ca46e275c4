using Lornetec.Ipc.NamedPipe;
using Xunit;

namespace Lornetec.Runner.Tests;

// NamedPipeServer itself needs Windows (pipe ACLs, a named ready event); here the real client talks to a
// pipe peer that speaks the server's protocol through the part's own StreamString.
public class IpcNamedPipeTests
{
    private sealed class TestConfig : INamedPipeConfig
    {
        /// <summary>
        /// A fresh name per config keeps parallel tests off each other's pipes.
        /// </summary>
        public string BasePipeName { get; } = "LornetecTest" + Guid.NewGuid().ToString("N");
        public string Token => "test-token";
        public string ServerReadyEventName => "unused";
        public string ClientMutexPrefix => "LornetecTestMutex.";
    }

    private static Task<string> ServeOnce(IPipeNameProvider names, string token, Func<string, string> reply) =>
        PipePeer.ServeOnce("Global\\" + names.GetPipeName(), server =>
        {
            var ss = new StreamString(server);
            ss.WriteString(token);
            string message = ss.ReadString();
            ss.WriteString(reply(message));
            return message;
        });

    [Fact]
    public async Task Client_message_round_trips_after_the_server_token_matches()
    {
        var config = new TestConfig();
        var names = new ManualPipeNameProvider(config);
        names.SetCurrentUser("alice");
        Task<string> served = ServeOnce(names, config.Token, m => "echo:" + m);

        // The non-ASCII character checks that the message survives the UTF-16 framing.
        string reply = await Task.Run(() => new NamedPipeClient(names, config).PushMessage("hello ✓"));

        Assert.Equal("echo:hello ✓", reply);
        Assert.Equal("hello ✓", await served.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task Client_sends_nothing_to_a_server_with_the_wrong_token()
    {
        var config = new TestConfig();
        var names = new ManualPipeNameProvider(config);
        names.SetCurrentUser("bob");
        Task serving = PipePeer.ServeOnce("Global\\" + names.GetPipeName(), server => new StreamString(server).WriteString("someone-else"));

        // Unlike the request-response client, this one returns an error string instead of
        // throwing.
        string reply = await Task.Run(() => new NamedPipeClient(names, config).PushMessage("secret"));
        await serving.WaitAsync(TimeSpan.FromSeconds(5));

        Assert.Equal("ERR:Missing token", reply);
    }

    [Fact]
    public void Frame_is_little_endian_byte_count_then_utf16()
    {
        var stream = new MemoryStream();
        new StreamString(stream).WriteString("PING");

        byte[] bytes = stream.ToArray();
        // The prefix counts bytes, not characters: "PING" is 4 UTF-16 code units, 8 bytes, so 4 +
        // 8 = 12 bytes in all.
        Assert.Equal(new byte[] { 8, 0, 0, 0 }, bytes[..4]);
        Assert.Equal(12, bytes.Length);

        stream.Position = 0;
        Assert.Equal("PING", new StreamString(stream).ReadString());
    }

    [Fact]
    public void Negative_length_and_short_streams_are_rejected()
    {
        // Four 0xFF bytes read as the little-endian int32 -1.
        Assert.Throws<InvalidOperationException>(() => new StreamString(new MemoryStream(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF })).ReadString());
        // The stream ends inside the 4-byte length prefix.
        Assert.Throws<InvalidOperationException>(() => new StreamString(new MemoryStream(new byte[] { 8, 0 })).ReadString());
        // The prefix promises 8 bytes but only 2 follow.
        Assert.Throws<InvalidOperationException>(() => new StreamString(new MemoryStream(new byte[] { 8, 0, 0, 0, 65, 0 })).ReadString());
    }

    [Fact]
    public void Manual_provider_needs_a_user_before_naming_the_pipe()
    {
        var config = new TestConfig();
        var names = new ManualPipeNameProvider(config);

        Assert.Throws<InvalidOperationException>(() => names.GetPipeName());
        names.SetCurrentUser("carol");
        // The pipe name is the base name, an underscore and the user.
        Assert.Equal(config.BasePipeName + "_carol", names.GetPipeName());
    }
}
