/*
 * Sends one text message to a local named-pipe server and returns its text reply, under a mutex
 * named from the config prefix plus the provider's user name. PushMessage takes the mutex, then
 * PushMessageCore connects, checks that the server first sends the configured token, writes the
 * message and reads one reply. Exchange failures come back as strings starting with "ERR:", which
 * CanConnect relies on when sending PING.
 */
using System.IO.Pipes;
using System.Security.Principal;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Ipc.NamedPipe;

public class NamedPipeClient
{
    private readonly IPipeNameProvider _pipeNameProvider;
    private readonly INamedPipeConfig _config;

    public NamedPipeClient(
        IPipeNameProvider pipeNameProvider,
        INamedPipeConfig config)
    {
        _pipeNameProvider = pipeNameProvider;
        _config = config;
    }

    private NamedPipeClientStream GetPipeClientStream()
    {
        var pipeName = "Global\\" + _pipeNameProvider.GetPipeName();
        Log.Debug($"[IPC] CLIENT will connect to: '{pipeName}'");
        // Create connection to the server
        return new NamedPipeClientStream(
            ".",
            pipeName,
            PipeDirection.InOut,
            PipeOptions.None,
            TokenImpersonationLevel.Impersonation);
    }

    public bool CanConnect()
    {
        try
        {
            // An "ERR:" reply fails this comparison, and any thrown exception also yields false.
            var result = PushMessage("PING");
            return result == "PONG";
        }
        catch (Exception)
        {
            return false;
        }
    }

    public string PushMessage(string messageContent)
    {
        if (!MutexWrapper.TryAcquire(
                $"{_config.ClientMutexPrefix}{_pipeNameProvider.Username}",
                out var mutex))
        {
            // The message is never sent in this case, but callers see the same "ERR:" prefix as
            // for exchange failures.
            return "ERR:Cannot acquire mutex.";
        }

        using (mutex)
        {
            return PushMessageCore(messageContent);
        }
    }

    private string PushMessageCore(string messageContent)
    {
        try
        {
            // A requested cancellation throws into the catch below and becomes an "ERR:" reply.
            _cts.Token.ThrowIfCancellationRequested();
            using var npcs = GetPipeClientStream();
            // On a timeout, Connect throws, and the catch below turns that into an "ERR:" reply.
            npcs.Connect(500); // Connect to server but... with timeout to avoid server freezes
            var ss = new StreamString(npcs);

            // Validate the server's signature string
            if (ss.ReadString() == _config.Token)
            {
                Log.Debug($"Sending to pipe: {messageContent.Truncate(70)}");
                // The order is fixed: the server speaks first with the token, then the client
                // writes, then the server replies once.
                ss.WriteString(messageContent);
                return ss.ReadString();
            }
            else
            {
                Log.Debug("Server could not be verified.");
                // The message is not written when the first string differs from the token.
                return "ERR:Missing token";
            }
        }
        catch (Exception e)
        {
            Log.Debug(e);
            // The exception is also passed to the shared handler before being reduced to its
            // message.
            ExceptionsPubSub.Instance.RequestHandling(e);
            return "ERR:" + e.Message;
        }
    }

    private readonly CancellationTokenSource _cts = new();
    private static readonly ILog Log = LogManager.GetLogger(typeof(NamedPipeClient));
}
