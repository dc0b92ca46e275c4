namespace Lornetec.CompareTool.Ipc.NamedPipe;

using System.IO.Pipes;
using System.Security.Principal;

using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetStandard.Extensions;

using log4net;

public class NamedPipeClient(IPipeNameProvider pipeNameProvider, INamedPipeConfig config)
{
	// The client logging are on debug as it is noisy.
	private static readonly ILog Log = LogManager.GetLogger(typeof(NamedPipeClient));
	private readonly CancellationTokenSource connectCancellation = new();
	public const string MutexBusyResponse = "ERR:Cannot acquire mutex.";

	private NamedPipeClientStream CreateStream()
	{
		// The "Global\\" prefix is added here, not by the name providers.
		var pipeName = "Global\\" + pipeNameProvider.GetPipeName();
		Log.Debug($"[IPC] CLIENT will connect to: '{pipeName}'");
		return new NamedPipeClientStream(".",
			pipeName,
			PipeDirection.InOut,
			PipeOptions.None,
			TokenImpersonationLevel.Impersonation);
	}

	public bool CanConnect()
	{
		try
		{
			// Any failure, including an error reply, counts as not reachable.
			return this.PushMessage("PING") == "PONG";
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Waits forever for the lock; use the overload to bound the wait.
	/// </summary>
	public string PushMessage(string messageContent)
		=> this.PushMessage(messageContent, Timeout.InfiniteTimeSpan);

	public string PushMessage(string messageContent, TimeSpan mutexTimeout)
	{
		MutexWrapper? mutex;
		// Lock is per user, so one request per user runs at a time across clients.
		if (!MutexWrapper.TryAcquire(config.ClientMutexPrefix + pipeNameProvider.Username,
			mutexTimeout,
			out mutex))
		{
			// A busy or timed-out lock returns this text instead of throwing.
			return NamedPipeClient.MutexBusyResponse;
		}

		using (mutex)
		{
			return this.PushMessageCore(messageContent);
		}
	}

	private string PushMessageCore(string messageContent)
	{
		try
		{
			// if user triggers another request whilst we are awaiting this one we want to kill it.
			this.connectCancellation.Token.ThrowIfCancellationRequested();

			using NamedPipeClientStream pipeClient = this.CreateStream();
			// A timeout of 500ms, then call the exception.
			pipeClient.Connect(500);

			// create a string stream to send and receive data to the server
			StreamString pipeStream = new(pipeClient);
			// validate server
			if (pipeStream.ReadString() == config.Token)
			{
				// Message is cut to 70 characters to keep debug logs short.
				Log.Debug($"Sending to pipe: {messageContent.Truncate(70)}");
				// send request to IpcServer
				pipeStream.WriteString(messageContent);

				// Read response.
				var output = pipeStream.ReadString();

				// the expectation is other pipes will respond in a verifiable form ("OK", "ERR" etc)
				return output;
			}
			else
			{
				Log.Debug("Server could not be verified.");
				// A server that does not send the token first gets no request.
				return "ERR:Missing token";
			}
		}
		catch (TimeoutException ex)
		{
			// No server answered in time; report it as an error reply only.
			Log.Debug(ex);
			return $"ERR:{ex.Message}";
		}
		catch (Exception ex)
		{
			Log.Debug(ex);
			ExceptionsPubSub.Instance.RequestHandling(
				ex,
				LogLevel.Error);

			// Errors come back as "ERR:" text, so callers must check the reply rather than catch.
			return $"ERR:{ex.Message}";
		}
	}
}
