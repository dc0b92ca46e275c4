using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Hosting.Server;

namespace Lornetec.HttpListener.Common.SessionRouting;

/// <summary>
/// An <see cref="IServer"/> that serves the application over
/// <see cref="System.IO.Pipes.NamedPipeServerStream"/> instances rather than a socket.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed partial class PipeHttpServer : IServer
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(PipeHttpServer));
    private readonly string _name;

    private readonly System.Collections.Concurrent.ConcurrentDictionary<int, Task> _connections
        = new();
    private CancellationTokenSource? _stop;
    private Task? _accepting;
    /// <summary>
    /// Only changed with Interlocked.Increment, so ids are unique even when updates overlap.
    /// </summary>
    private int _id;

    public PipeHttpServer(string pipeName)
    {
        ArgumentException.ThrowIfNullOrEmpty(pipeName);
        _name = pipeName;
    }

    /// <summary>The name of the pipe this server listens on.</summary>
    public string PipeName => _name;

    public IFeatureCollection Features { get; } = new FeatureCollection();

    public Task StartAsync<TContext>(
        IHttpApplication<TContext> application,
        CancellationToken cancellationToken) where TContext : notnull
    {
        // A second start would replace the token source and the loop, and lose track of the first
        // loop.
        if (_stop != null)
        {
            throw new InvalidOperationException("The pipe server has already started.");
        }

        // The first instance is created before StartAsync returns, so once the host
        // has started, any process that can reach the pipe can connect to it.
        var first = CreatePipe(first: true);

        _stop = new CancellationTokenSource();
        _accepting = Accept(application, first, _stop.Token);
        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        if (_stop == null)
        {
            return;
        }

        await _stop.CancelAsync().ConfigureAwait(false);

        if (_accepting is not null)
        {
            // The accept loop must end before the connections are read, or it could add one after
            // the wait begins.
            await _accepting.ConfigureAwait(false);
        }

        // Wait for the open connections to finish, but only for as long as the host
        // is willing to wait.
        var drained = Task.WhenAll(_connections.Values);
        // WhenAny ends at whichever comes first: every connection finished, or the host's token
        // cancelled. Connections still running at that point are left as they are.
        await Task.WhenAny(drained, Task.Delay(Timeout.Infinite, cancellationToken))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Cancels the accept loop if <see cref="StopAsync"/> has not already done so, and
    /// frees the token source, which nothing else would.
    /// </summary>
    public void Dispose()
    {
        _stop?.Cancel();
        _stop?.Dispose();
    }

    private NamedPipeServerStream CreatePipe(bool first)
    {
        // FirstPipeInstance makes creation fail if another process already owns the
        // name. Every instance after the first must omit it: it may be passed only
        // once, and the pipe exists by then.
        var options = PipeOptions.Asynchronous
            | (first ? PipeOptions.FirstPipeInstance : 0);

        // PipeSecurity is owned by the resulting stream and cannot be supplied to
        // an existing one, so it is attached at creation.
        return NamedPipeServerStreamAcl.Create(
            _name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte, options,
            inBufferSize: 0, outBufferSize: 0,
            pipeSecurity: Security());
    }

    /// <summary>
    /// Who may connect: the current user with full control, Local Service and Local
    /// System with read and write access, and nobody logged on over the network.
    ///
    /// The system identities are LocalServiceSid and LocalSystemSid rather than the
    /// account names, which would be wrong on a host with those names localized.
    /// </summary>
    private static PipeSecurity Security()
    {
        var pipe = new PipeSecurity();
        var owner = WindowsIdentity.GetCurrent().User
            ?? throw new InvalidOperationException("This process has no user SID.");

        // The owner first and unconditionally: a process must be able to reconnect
        // and to change the ACL.
        pipe.AddAccessRule(new PipeAccessRule(owner,
            PipeAccessRights.FullControl, AccessControlType.Allow));

        pipe.AddAccessRule(new PipeAccessRule(
            new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null),
            PipeAccessRights.ReadWrite, AccessControlType.Allow));

        pipe.AddAccessRule(new PipeAccessRule(
            new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
            PipeAccessRights.ReadWrite, AccessControlType.Allow));

        // A Deny entry outranks any Allow once the ACL is in canonical order, so a network logon
        // is refused even if it also matches the owner.
        pipe.AddAccessRule(new PipeAccessRule(
            new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
            PipeAccessRights.FullControl, AccessControlType.Deny));

        return pipe;
    }

    private async Task Accept<TContext>(
        IHttpApplication<TContext> application, NamedPipeServerStream first,
        CancellationToken stop) where TContext : notnull
    {
        var pipe = first;
        // The loop ends on cancellation, or if the replacement instance comes back null.
        while (pipe != null)
        {
            try
            {
                await pipe.WaitForConnectionAsync(stop).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // The pending instance never got a client, so it is disposed here and no
                // replacement is made.
                await pipe.DisposeAsync().ConfigureAwait(false);
                break;
            }
            catch (IOException ex)
            {
                // A connection that failed before it was served costs only this
                // instance: replace it and keep listening.
                Log.Debug($"[pipe] {_name}: a connection failed before it was served: {ex.Message}");
                await pipe.DisposeAsync().ConfigureAwait(false);
                // The replacement is created as a later instance, without FirstPipeInstance.
                pipe = await CreateNextInstanceAsync(stop).ConfigureAwait(false);
                continue;
            }

            var connection = pipe;
            int id = Interlocked.Increment(ref _id);
            // Serving runs without being awaited here, so the loop can go straight on to open the
            // next instance.
            _connections[id] = Serve(application, connection, id, stop);
            // The entry removes itself when its connection ends, so StopAsync waits only for
            // connections still open. The id comes from Interlocked.Increment, so no two
            // connections share a key.
            _connections[id].ContinueWith(_ => _connections.TryRemove(id, out _), TaskScheduler.Default);

            // A new instance must exist before the next client can connect, since every instance
            // serves only one client.
            pipe = await CreateNextInstanceAsync(stop).ConfigureAwait(false);
        }
    }

    private sealed class BodyDetectionFeature : IHttpRequestBodyDetectionFeature
    {
        private readonly bool _canHaveBody;

        public BodyDetectionFeature(IHeaderDictionary headers)
        {
            // A request is treated as having a body when it has a positive Content-Length, a
            // Transfer-Encoding or a Content-Type. A Content-Length of zero or a missing one, with
            // neither of the others, means no body.
            _canHaveBody = headers.ContentLength > 0
                || headers.ContainsKey("Transfer-Encoding")
                || headers.ContainsKey("Content-Type");
        }

        public bool CanHaveBody => _canHaveBody;
    }

    private sealed class RequestLifetimeFeature : IHttpRequestLifetimeFeature
    {
        private readonly CancellationTokenSource _aborted;

        public RequestLifetimeFeature(CancellationTokenSource aborted)
        {
            _aborted = aborted;
            // The token is captured once, so Abort cancels it only while the setter has not
            // replaced it.
            RequestAborted = _aborted.Token;
        }

        public CancellationToken RequestAborted { get; set; }

        public void Abort()
        {
            _aborted.Cancel();
        }
    }
}
