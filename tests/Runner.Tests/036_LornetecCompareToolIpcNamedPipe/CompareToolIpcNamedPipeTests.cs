using System.Security.Authentication;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Xunit;

namespace Lornetec.Runner.Tests;

// NamedPipeServer itself needs Windows (pipe ACLs, a named ready event); here the real clients talk to a
// pipe peer that speaks the server's protocol through the part's own StreamString.
public class CompareToolIpcNamedPipeTests
{
    /// <summary>
    /// The peer writes its token first, reads one message, writes the reply and returns the message
    /// for the asserts.
    /// </summary>
    private static Task<string> ServeOnce(string pipeName, string token, Func<string, string> reply) =>
        PipePeer.ServeOnce(pipeName, server =>
        {
            var ss = new StreamString(server);
            ss.WriteString(token);
            string message = ss.ReadString();
            ss.WriteString(reply(message));
            return message;
        });

    [Fact]
    public async Task Request_response_client_accepts_the_token_the_server_sends()
    {
        string pipeName = "LornetecTest" + Guid.NewGuid().ToString("N");
        Task<string> served = ServeOnce(pipeName, NamedPipeServerConstants.Instance.Token, m => "got:" + m);

        using var client = new NamedPipeClientRequestResponse(pipeName);
        string reply = await client.SendMessageAsync("compare a b", timeout: 5000);

        Assert.Equal("got:compare a b", reply);
        Assert.Equal("compare a b", await served.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task Request_response_client_refuses_a_server_with_another_token()
    {
        string pipeName = "LornetecTest" + Guid.NewGuid().ToString("N");
        // The peer sends only a foreign token; the client must throw rather than send its message.
        Task serving = PipePeer.ServeOnce(pipeName, server => new StreamString(server).WriteString("someone-else"));

        using var client = new NamedPipeClientRequestResponse(pipeName);
        await Assert.ThrowsAsync<AuthenticationException>(() => client.SendMessageAsync("compare a b", timeout: 5000));
        await serving.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task Push_client_round_trips_through_the_per_user_pipe()
    {
        var config = NamedPipeServerConstants.Instance;
        var names = new ManualPipeNameProvider(config);
        names.SetCurrentUser("test" + Guid.NewGuid().ToString("N"));
        // The peer serves under the provider's per-user name with the Global\ prefix.
        Task<string> served = ServeOnce("Global\\" + names.GetPipeName(), config.Token, m => "ok:" + m);

        // PushMessage is synchronous and blocks until the reply arrives, so it runs off the test
        // thread while the peer serves.
        string reply = await Task.Run(() => new NamedPipeClient(names, config).PushMessage("hello", TimeSpan.FromSeconds(5)));

        Assert.Equal("ok:hello", reply);
        Assert.Equal("hello", await served.WaitAsync(TimeSpan.FromSeconds(5)));
    }

}
