/*
 * Authenticates each new connection with a shared secret before the rest of the connection
 * pipeline sees it. UseSharedSecretAuth wraps the next delegate so that runAuth runs
 * HandshakeAsync first, with a time limit, and calls next only if it succeeds. In the handshake,
 * each side writes its 37-byte hello before reading the peer's. It then builds proofs with
 * ComputeProof from a role label and both nonces, sends its own proof and checks the one it
 * receives. Any failure aborts the connection.
 */
using System;
using System.Buffers;
using System.IO;
using System.IO.Pipelines;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Connections;

using log4net;

namespace Lornetec.CompareRunner;

/// <summary>
/// Shared-secret authentication installed as connection middleware.
///
/// Each side sends a hello carrying its own nonce, then an HMAC-SHA256 proof
/// over (role label, client nonce, server nonce) and checks the peer's proof.
/// Failures abort the connection before the next middleware runs.
/// </summary>
internal static class SharedSecretConnectionAuth
{
	private const int  NONCE_LEN    = 32;
	/// <summary>
	/// The hello is 4 magic bytes, 1 version byte and a 32-byte nonce (4 + 1 + 32 = 37); BuildHello
	/// and readHello both index by this layout.
	/// </summary>
	private const int  HELLO_LEN    = 37;
	private const byte WIRE_VERSION = 1;
	private const byte LABEL_CLIENT = (byte)'C';
	private const byte LABEL_SERVER = (byte)'S';

	private static readonly ILog               Log = LogManager.GetLogger(typeof(SharedSecretConnectionAuth));
	private static readonly byte[]             Magic = { (byte)'D', (byte)'R', (byte)'S', (byte)'C' };
	/// <summary>
	/// Covers the whole handshake, not each read, because runAuth applies it to a single token.
	/// </summary>
	private static readonly TimeSpan           AcceptTimeout = TimeSpan.FromSeconds(2);

	public static IConnectionBuilder UseSharedSecretAuth(
		this IConnectionBuilder builder,
		byte[]                  sharedSecret,
		ConnectionRole          role) =>
		builder.Use(next => context => runAuth(context, next, sharedSecret, role));

	private static async Task runAuth(
		ConnectionContext context,
		ConnectionDelegate next,
		byte[]             sharedSecret,
		ConnectionRole     role)
	{
		try
		{
			// The linked token is canceled either when the connection closes or when the timeout
			// elapses, whichever comes first.
			using var linked = CancellationTokenSource.CreateLinkedTokenSource(context.ConnectionClosed);
			linked.CancelAfter(AcceptTimeout);
			await HandshakeAsync(context.Transport, sharedSecret, role, linked.Token).ConfigureAwait(false);
		}
		catch (Exception e)
		{
			string msg = $"Rejected {role} connection {context.ConnectionId}: shared-secret " +
				$"handshake failed: {e.GetType().Name}: {e.Message}";
			// Bad magic, a wrong version or a proof mismatch is logged as a warning. A
			// cancellation while the connection is still open can only come from the timer, so it
			// is reported as a timeout. Anything else, such as the peer closing, is logged at
			// debug level.
			if (e is InvalidDataException)
				Log.Warn(msg);
			else if (e is OperationCanceledException && !context.ConnectionClosed.IsCancellationRequested)
				Log.Warn($"Rejected {role} connection {context.ConnectionId}: handshake timed out after {AcceptTimeout.TotalSeconds}s");
			else
				Log.Debug(msg);
			// Returning here means next is never invoked for a rejected connection.
			context.Abort(new ConnectionAbortedException("shared-secret handshake failed", e));
			return;
		}

		await next(context).ConfigureAwait(false);
	}

	/// <summary>
	/// Both sides: [magic][version][ownNonce] → [ownProof], then read and verify the peer's proof.
	/// </summary>
	internal static async Task HandshakeAsync(
		IDuplexPipe                     transport,
		byte[]                          secret,
		ConnectionRole                  role,
		CancellationToken               ct)
	{
		var   ownNonce = RandomNumberGenerator.GetBytes(NONCE_LEN);

		await writeHello(transport.Output, ownNonce, ct).ConfigureAwait(false);

		var peerNonce = await readHello(transport.Input, ct).ConfigureAwait(false);

		// The nonces are put in client-then-server order so that both sides feed identical bytes
		// to ComputeProof, whichever role they hold.
		var (clientNonce, serverNonce) = role == ConnectionRole.Client ? (ownNonce, peerNonce) : (peerNonce, ownNonce);

		// The labels differ by direction, so the proof a side sends never matches the one it
		// expects back, even though the secret and nonces are shared.
		var ownProofLabel  = role == ConnectionRole.Client ? LABEL_CLIENT : LABEL_SERVER;
		var peerProofLabel = role == ConnectionRole.Client ? LABEL_SERVER : LABEL_CLIENT;

		var ownProof = ComputeProof(secret, ownProofLabel, clientNonce, serverNonce);

		await writeBytes(transport.Output, ownProof, ct).ConfigureAwait(false);

		// Reads exactly as many bytes as its own proof, which is 32 for HMAC-SHA256.
		var peerProof = await ReadExactAsync(transport.Input, ownProof.Length, ct).ConfigureAwait(false);

		var expected = ComputeProof(secret, peerProofLabel, clientNonce, serverNonce);

		// The fixed-time comparison takes the same time wherever the first differing byte lies.
		if (!CryptographicOperations.FixedTimeEquals(peerProof, expected))
			throw new InvalidDataException("peer proof mismatch");
	}

	internal static byte[] ComputeProof(byte[] secret, byte label, byte[] clientNonce, byte[] serverNonce)
	{
		// The input is 65 bytes: the label at index 0, the client nonce at 1–32 and the server
		// nonce at 33–64.
		var   input = new byte[1 + NONCE_LEN + NONCE_LEN];
		input[0] = label;
		Buffer.BlockCopy(clientNonce, 0, input, 1,               NONCE_LEN);
		Buffer.BlockCopy(serverNonce, 0, input, 1 + NONCE_LEN,   NONCE_LEN);

		return HMACSHA256.HashData(secret, input);
	}

	internal static byte[] BuildHello(byte[] nonce)
	{
		var   hello = new byte[HELLO_LEN];
		Buffer.BlockCopy(Magic, 0, hello, 0,           Magic.Length);

		// The version sits at index 4, so the nonce starts at index 5.
		hello[Magic.Length] = WIRE_VERSION;

		Buffer.BlockCopy(nonce, 0, hello, Magic.Length + 1, NONCE_LEN);

		return hello;
	}

	private static async ValueTask writeHello(PipeWriter writer, byte[] nonce, CancellationToken ct)
	{
		await writeBytes(writer, BuildHello(nonce), ct).ConfigureAwait(false);
	}

	private static async ValueTask writeBytes(PipeWriter writer, byte[] data, CancellationToken ct)
	{
		await writer.WriteAsync(data, ct).ConfigureAwait(false);
	}

	private static async ValueTask<byte[]> readHello(PipeReader reader, CancellationToken ct)
	{
		var hello = await ReadExactAsync(reader, HELLO_LEN, ct).ConfigureAwait(false);

		for (int i = 0; i < Magic.Length; i++)
		{
			if (hello[i] != Magic[i])
				throw new InvalidDataException("bad handshake magic");
		}

		if (hello[Magic.Length] != WIRE_VERSION)
			throw new InvalidDataException($"unsupported handshake version {hello[Magic.Length]}");

		var    nonce = new byte[NONCE_LEN];

		Buffer.BlockCopy(hello, Magic.Length + 1, nonce, 0, NONCE_LEN);

		return nonce;
	}

	internal static async ValueTask<byte[]> ReadExactAsync(PipeReader reader, int count, CancellationToken ct)
	{
		while (true)
		{
			var result = await reader.ReadAsync(ct).ConfigureAwait(false);
			var buffer = result.Buffer;

			if (buffer.Length >= count)
			{
				// Bytes beyond count, such as a proof that arrived in the same segment as the
				// hello, stay unconsumed for the next call.
				var chunk   = buffer.Slice(0, count);
				var bytes   = chunk.ToArray();

				reader.AdvanceTo(chunk.End);

				return bytes;
			}

			// Nothing is consumed but everything is marked examined, so the next ReadAsync waits
			// for new data instead of returning the same buffer.
			reader.AdvanceTo(buffer.Start, buffer.End);

			if (result.IsCanceled)
				throw new OperationCanceledException("handshake read canceled");

			if (result.IsCompleted)
				throw new EndOfStreamException("peer closed during handshake");
		}
	}
}
