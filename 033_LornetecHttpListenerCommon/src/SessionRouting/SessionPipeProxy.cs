using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using log4net;

namespace Lornetec.HttpListener.Common.SessionRouting;

/// <summary>The listener service's half of session pipe routing: a request for a session's listen
/// port is relayed to the desktop app in that session over the session's pipe, and the app's
/// response is streamed back unchanged.</summary>
[SupportedOSPlatform("windows")]
public sealed class SessionPipeProxy
{
	/// <summary>Marks a response that came from here rather than from the user's app: the app was
	/// unreachable or could not be relayed to.</summary>
	public const string ListenerHeader = "X-Lornetec-Listener";

	private const string ProtocolVersion = "lornetec-http/1";

	private static readonly ILog Log = LogManager.GetLogger(typeof(SessionPipeProxy));

	private readonly Func<HttpContext, uint?> callerSession;
	private readonly Func<uint, string> pipeName;
	private readonly Func<PipeStream, uint?> serverSession;
	/// <summary>
	/// Set once in the constructor and shared by every request this proxy serves.
	/// </summary>
	private readonly TimeSpan connectTimeout;

	/// <param name="callerSession">The session the request is to be relayed to,
	/// or null when the request carried none.</param>
	/// <param name="pipeName">The pipe's name for one session.</param>
	/// <param name="serverSession">How the app's pipe proves its owner, by default
	/// SessionPipe.ServerSession.</param>
	/// <param name="connectTimeout">How long to look for the app's pipe before concluding the app
	/// has no listener in that session.</param>
	public SessionPipeProxy(Func<HttpContext, uint?> callerSession, Func<uint, string> pipeName,
		Func<PipeStream, uint?>? serverSession = null, TimeSpan? connectTimeout = null)
	{
		this.callerSession = callerSession;
		this.pipeName = pipeName;
		this.serverSession = serverSession ?? SessionPipe.ServerSession;
		this.connectTimeout = connectTimeout ?? TimeSpan.FromSeconds(2);
	}

	/// <summary>Serves the request over the relay. Either the app answers, or this service answers
	/// for it with a 502 that says why.</summary>
	public async Task InvokeAsync(HttpContext context)
	{
		// The caller says which session to relay to. Without it no relay happens at all.
		var session = callerSession(context);
		// Routing guarantees a session here, so a missing one is a wiring fault and not a client
		// error.
		if (session is null)
			throw new InvalidOperationException(
				"A request without a caller session was somehow routed to the pipe proxy.");

		var name = pipeName(session.Value);
		var aborted = context.RequestAborted;
		var pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
		await using (pipe.ConfigureAwait(false))
		{
			try
			{
				// The timeout is whole milliseconds; a fractional part is dropped, and the default
				// 2 seconds gives 2000.
				await pipe.ConnectAsync((int)connectTimeout.TotalMilliseconds, aborted).ConfigureAwait(false);
			}
			catch (TimeoutException)
			{
				// No such pipe: the app is not running in this session, or its listener
				// never started.
				await WriteError(context, StatusCodes.Status502BadGateway,
					$"No running desktop update listener for the selected session (port {context.Request.Host.Port}).")
					.ConfigureAwait(false);
				return;
			}

			// A pipe reachable by name is not evidence of who owns it: it must belong to the
			// session the request is relayed to.
			if (serverSession(pipe) != session.Value)
			{
				Log.Warn($"[proxy] The pipe '{name}' does not belong to session {session.Value}.");
				await WriteError(context, StatusCodes.Status502BadGateway,
					$"Cannot reach the updater's listener in session #{session.Value}: its pipe belongs to another session.")
					.ConfigureAwait(false);
				return;
			}

			try
			{
				await RelayTo(context, pipe, aborted).ConfigureAwait(false);
			}
			catch (Exception exception) when (exception is IOException or ObjectDisposedException)
			{
				// The app's pipe vanished mid-conversation. Before the response starts this answers
				// with a 502; once it has started, the connection is aborted instead.
				await WriteError(context, StatusCodes.Status502BadGateway,
					"The desktop app closed its pipe before finishing its response.")
					.ConfigureAwait(false);
			}
		}
	}

	/// <summary>Checks the app's protocol version, relays the request over the pipe and streams the
	/// app's response back.</summary>
	private static async Task RelayTo(HttpContext context, NamedPipeClientStream pipe, CancellationToken aborted)
	{
		// The app speaks first: its version frame is read before anything of the request is sent,
		// so a mismatched app never receives a request it may misparse.
		var version = await PipeHttpFraming.ReadTextFrameAsync(pipe, aborted).ConfigureAwait(false);
		if (version != ProtocolVersion)
		{
			Log.Warn($"[proxy] The app speaks '{version}', this service '{ProtocolVersion}'.");
			await WriteError(context, StatusCodes.Status502BadGateway,
				"The desktop app and the listener service are different versions; update both.").ConfigureAwait(false);
			return;
		}

		var request = context.Request;
		await PipeHttpFraming.WriteJsonFrameAsync(pipe, new Connections.PipeRequestHead(
			request.Method, request.Path.Value ?? "/",
			request.QueryString.Value ?? "", PipeHttpFraming.HeadersToPairs(request.Headers)),
			aborted).ConfigureAwait(false);

		// The body copy runs alongside reading the response head, so an app that answers before
		// reading the whole body is not stalled behind a body upload the pipe cannot absorb.
		var bodyCopy = CopyRequestBodyAsync(request.Body, pipe, aborted);

		// A null head means the pipe ended before any response frame; throwing
		// EndOfStreamException, an IOException, lets InvokeAsync treat it like a vanished pipe.
		var head = await PipeHttpFraming.ReadJsonFrameAsync<PipeResponses.PipeResponseHead>(pipe, aborted).ConfigureAwait(false)
			?? throw new EndOfStreamException("The app closed the pipe without answering.");

		var response = context.Response;
		response.StatusCode = head.Status;
		PipeHttpFraming.ApplyHeaderPairs(response.Headers, head.Headers);

		var relay = new NamedPipeReader(pipe);
		var buffer = new byte[64 * 1024];
		int count;
		while ((count = await relay.ReadAsync(buffer, aborted).ConfigureAwait(false)) > 0)
		{
			await response.Body.WriteAsync(buffer.AsMemory(0, count), aborted).ConfigureAwait(false);
			// Flushing each chunk streams the reply as it arrives instead of holding it until the
			// app finishes.
			await response.Body.FlushAsync(aborted).ConfigureAwait(false);
		}

		// Awaited only after the response is streamed; a body copy that failed because the app
		// stopped reading does not undo a response that already went out.
		try { await bodyCopy.ConfigureAwait(false); }
		catch (Exception exception) when (exception is IOException or ObjectDisposedException) { /* the response finished without it */ }
	}

	/// <summary>Copies the request body into the pipe without buffering it whole.</summary>
	private static async Task CopyRequestBodyAsync(Stream body, Stream pipe, CancellationToken aborted)
	{
		var writer = new NamedPipeWriter(pipe, null);
		var buffer = new byte[64 * 1024];
		int count;
		while ((count = await body.ReadAsync(buffer, aborted).ConfigureAwait(false)) > 0)
			await writer.WriteAsync(buffer.AsMemory(0, count), aborted).ConfigureAwait(false);
		// Terminate marks the end of the body on the pipe, so the app can tell an empty or
		// finished body from one still arriving.
		await writer.Terminate(aborted).ConfigureAwait(false);
	}

	private static Task WriteError(HttpContext context, int status, string message)
	{
		// Once headers are sent the status cannot change, so aborting the connection is the only
		// signal left that the reply is incomplete.
		if (context.Response.HasStarted)
		{
			// The response has already started: there is nothing gentle left to say.
			context.Abort();
			return Task.CompletedTask;
		}
		// Clears any status and headers already copied from the app, so the error is not mixed
		// with its response.
		context.Response.Clear();
		context.Response.StatusCode = status;
		context.Response.ContentType = "text/plain; charset=utf-8";
		// Marks the answer as coming from the listener, not the app.
		context.Response.Headers[ListenerHeader] = "service";
		return context.Response.WriteAsync(message);
	}
}
