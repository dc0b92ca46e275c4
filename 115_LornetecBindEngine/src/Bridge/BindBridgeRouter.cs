/*
 * Routes page queries and commands to typed handlers and turns their results into outbound frames.
 * Each handler is checked against the schema in BindBridgeTable when it is registered. A call then
 * runs in fixed order: the name is looked up, the size is checked, the JSON body is decoded, the
 * handler runs either directly or on the current matter session, the result is serialized and
 * passed through PayloadGuard, and the frames are written. Answers, rejections, events and state
 * changes all go into one unbounded channel with a single reader. A thread-static field marks a
 * running handler, so events it raises ahead go out before its answer.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Bridge;

public sealed class BindBridgeRouter
{
    private IMatterSessionResolver sessions;
    private PayloadGuard guard;

    public BindBridgeRouter(IMatterSessionResolver sessions, PayloadGuard guard)
    {
        this.sessions = sessions;
        this.guard = guard;
        queryHandlers = new Dictionary<string, QueryHandler>();
        commandHandlers = new Dictionary<string, CommandHandler>();
        // SingleReader matches ClaimOutbound, which allows only one caller to take the reader.
        outbound = Channel.CreateUnbounded<BindOutbound>(new UnboundedChannelOptions { SingleReader = true });
    }

    /// <summary>
    /// Names in this set are exempt from the 102400-byte limit in GuardSize; the size check is the
    /// only place the router uses it.
    /// </summary>
    public static IReadOnlySet<string> HostOwned { get; } = new HashSet<string>
    {
        "host.info", "matter.pickLocation", "host.pickOutputLocation", "sources.pick",
        "rulePacks.pickCover", "settings.effective", "settings.syncLibrary",
        "telemetry.get", "telemetry.set", "telemetry.trackFromPage", "telemetry.pageError",
        "terms.get", "terms.accept", "support.status", "support.setDetailedLogging", "support.saveLogs",
        "dms.status", "dms.signIn", "dms.signOut", "dms.setServer",
        "update.status", "update.restart", "update.check",
        "licence.status", "licence.activate", "licence.deactivate",
        "shell.openExternal", "window.close", "window.closeReceived", "window.minimize", "window.toggleMaximize",
        "window.requestClose",
    };

    /// <summary>The frames the bridge sends, in order: answers, rejections, and events as the handlers
    /// raised them. Only one reader may claim the queue. Unbounded and nonblocking to write.</summary>
    public ChannelReader<BindOutbound> ClaimOutbound()
    {
        // The exchange sets the flag and returns its old value in one atomic step, so only the
        // first caller sees 0 and two racing callers cannot both get the reader.
        if (Interlocked.Exchange(ref outboundReader, 1) != 0)
        {
            throw new InvalidOperationException("the router's outbound queue already has its reader");
        }

        return outbound.Reader;
    }

    public IReadOnlyCollection<string> HandledQueries => queryHandlers.Keys;
    public IReadOnlyCollection<string> HandledCommands => commandHandlers.Keys;

    /// <summary>
    /// Registers a query that runs directly on the caller's path with no matter session; the result
    /// is boxed to object so both kinds of handler fit one QueryHandler record.
    /// </summary>
    public void Handle<TRequest, TResponse>(
        string query,
        Func<TRequest, BindQueryContext, CancellationToken, Task<TResponse>> handler)
    {
        Register<TRequest, TResponse>(
            query,
            offMatter: async (request, context, ct) => await handler((TRequest)request!, context, ct),
            inMatter: null);
    }

    /// <summary>
    /// Registers a query whose synchronous work later runs inside the current session's RunAsync.
    /// If no matter is open, QueryAsync rejects it with matterNotOpen.
    /// </summary>
    public void HandleInMatter<TRequest, TResponse>(
        string query,
        Func<IMatterSession, TRequest, BindQueryContext, CancellationToken, TResponse> work)
    {
        Register<TRequest, TResponse>(
            query,
            offMatter: null,
            inMatter: (session, request, context, ct) => work(session, (TRequest)request!, context, ct));
    }

    public void HandleCommand<TPayload>(
        string command,
        Action<IMatterSession, TPayload, BindQueryContext> handler)
    {
        if (!BindBridgeTable.Commands.TryGetValue(command, out var payload))
        {
            throw new ArgumentException($"{command} is not a schema command", nameof(command));
        }

        // A command with no payload in the schema must be registered with TPayload of object, and
        // Decode then passes it null.
        if (typeof(TPayload) != (payload ?? typeof(object)))
        {
            throw new ArgumentException($"{command} carries {payload?.Name ?? "nothing"}", nameof(command));
        }

        // Dictionary.Add throws on a duplicate name, so each command has at most one handler.
        commandHandlers.Add(
            command,
            new CommandHandler(payload, Run: (session, p, context) => handler(session!, (TPayload)p!, context)));
    }

    /// <summary>
    /// This overload passes no deliver callback, so it writes no answer or event frames and only
    /// returns the answer.
    /// </summary>
    public Task<BindAnswer> QueryAsync(string name, ReadOnlyMemory<byte> request, CancellationToken ct)
        => QueryAsync(name, request, deliver: null, ct);

    /// <summary>Handle one query that arrived over the wire: send its answer (or rejection) to the page
    /// as a frame. A cancellation of our own sends nothing.</summary>
    public async Task DispatchAsync(string queryId, string name, ReadOnlyMemory<byte> request, CancellationToken ct)
    {
        try
        {
            // The deliver callback writes the answer first and then the events the handler
            // collected, so the page sees events after the answer they belong to.
            await QueryAsync(
                name,
                request,
                deliver: answer =>
                {
                    WriteOutbound(new QueryResolved(queryId, answer.Result));
                    foreach (var evt in answer.Events)
                    {
                        WriteOutbound(evt);
                    }
                },
                ct);
        }
        catch (BindQueryException rejection)
        {
            WriteOutbound(new QueryRejected(queryId, Drop(rejection)));
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // we're going down — no one to reject to
        }
        catch (Exception)
        {
            // Any other failure still rejects the query so the page is not left waiting, and is
            // then rethrown to the caller.
            WriteOutbound(new QueryRejected(queryId, Drop(new BindQueryException("internalError"))));
            throw;
        }
    }

    /// <summary>Handle one command that arrived over the wire. There is nothing to send back; the
    /// events the handler raised are sent.</summary>
    public async Task CommandAsync(string name, ReadOnlyMemory<byte> payload, CancellationToken ct)
    {
        // The schema lookup comes before the handler lookup, so an unknown name and a schema
        // command that nobody registered give different keys. Both errors reach the caller as
        // exceptions, because no frame is written for a command.
        if (!BindBridgeTable.Commands.ContainsKey(name))
        {
            throw new BindQueryException("unknownCommand", Missing(name));
        }

        if (!commandHandlers.TryGetValue(name, out var handler))
        {
            throw new BindQueryException("notImplemented", Missing(name));
        }

        GuardSize(name, payload);
        var request = Decode(name, handler.Payload, payload);
        var session = sessions.Current;

        // With no matter open, the handler runs at once on this thread and receives a null
        // session.
        if (session is null)
        {
            RunHandler(null);
            return;
        }

        await session.RunAsync(_ => RunHandler(session), ct);

        // Returns true only so that it can be passed to RunAsync as a value-returning function.
        // Events are written after the handler finishes, while events raised ahead through Locked
        // go out during the run.
        bool RunHandler(IMatterSession? target)
        {
            var context = new BindQueryContext();
            Locked(() => handler.Run(target, request, context));
            foreach (var evt in context.Events)
            {
                WriteOutbound(evt);
            }

            return true;
        }
    }

    /// <summary>
    /// Raise a host event outside any query. Runs on the matter when one is open, directly otherwise.
    /// </summary>
    public Task RaiseAsync<T>(string name, T payload, CancellationToken ct)
        => RaiseAsync([(name, (object?)payload)], ct);

    /// <summary>Raise several events in one go.</summary>
    public Task RaiseAsync(IReadOnlyList<(string Name, object? Payload)> events, CancellationToken ct)
    {
        // Event frames are built on the caller's thread before the session is asked to run
        // anything.
        var raised = events.Select(e => BindQueryContext.Event(e.Name, e.Payload)).ToList();
        var session = sessions.Current;

        if (session is null)
        {
            // With no session, the frames are written synchronously and the task already holds
            // Deliver's result.
            return Task.FromResult(Deliver(raised));
        }

        return session.RunAsync(_ => Deliver(raised), ct);
    }

    /// <summary>Raise one event, ahead of a query answer when written from inside one. Otherwise it is
    /// raised as <see cref="RaiseAsync{T}"/> would.</summary>
    internal Task RaiseAheadAsync<T>(string name, T payload, CancellationToken ct)
    {
        // current equals this only on a thread inside TransferringWriterOwner for this router,
        // which means in-matter query work or a command handler. Elsewhere, including off-matter
        // queries, it falls back to RaiseAsync.
        if (current != this)
        {
            return RaiseAsync(name, payload, ct);
        }

        // The frame is written straight away, while the query's answer is only written after its
        // work returns, so this event precedes the answer.
        WriteOutbound(BindQueryContext.Event(name, payload));

        return Task.CompletedTask;
    }

    /// <summary>Publish a state value under <paramref name="name"/>.</summary>
    public void PublishState<T>(string name, T value)
    {
        // State frames skip the session and the guard and go to the queue at once.
        WriteOutbound(new StateChanged(name, JsonSerializer.SerializeToNode(value, BindJson.Options)));
    }

    private readonly Dictionary<string, QueryHandler> queryHandlers;

    private readonly Dictionary<string, CommandHandler> commandHandlers;
    private readonly Channel<BindOutbound> outbound;
    /// <summary>
    /// 0 means unclaimed and 1 means claimed; it is only read and changed through
    /// Interlocked.Exchange.
    /// </summary>
    private int outboundReader;

    // the router whose handler is running on this thread
    [ThreadStatic]
    private static BindBridgeRouter? current;

    private async Task<BindAnswer> QueryAsync(
        string name,
        ReadOnlyMemory<byte> request,
        Action<BindAnswer>? deliver,
        CancellationToken ct)
    {
        if (!BindBridgeTable.Queries.ContainsKey(name))
        {
            throw new BindQueryException("unknownQuery", Missing(name));
        }

        if (!queryHandlers.TryGetValue(name, out var found))
        {
            throw new BindQueryException("notImplemented", Missing(name));
        }

        GuardSize(name, request);
        var decoded = Decode(name, found.Request, request);
        var inMatter = found.InMatter;

        if (inMatter is null)
        {
            var context = new BindQueryContext();
            object? offResult;
            try
            {
                offResult = await found.OffMatter!(decoded, context, ct);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                // A cancellation the caller did not request becomes a "cancelled" rejection. When
                // ct itself was cancelled, the exception propagates and DispatchAsync sends
                // nothing.
                throw new BindQueryException("cancelled");
            }

            return Answer(
                Guard(name, found.Shape, request, offResult, view: null),
                context,
                deliver);
        }

        // An in-matter query needs an open session, and the session is read once so that later
        // checks compare against this same instance.
        var session = sessions.Current ?? throw new BindQueryException("matterNotOpen");

        try
        {
            return await session.RunAsync(token => ReadInMatter(token), ct);
        }
        catch (ObjectDisposedException)
        {
            // A session disposed while the query waits or runs is reported as the matter no longer
            // being open.
            throw new BindQueryException("matterNotOpen");
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // the matter went away under us — report that, not a cancellation nobody asked for
            throw new BindQueryException(
                sessions.Current == session ? "cancelled" : "matterNotOpen");
        }

        BindAnswer ReadInMatter(CancellationToken token)
        {
            var context = new BindQueryContext();
            object? inMatterResult;
            try
            {
                // Marks this thread as running this router's handler, so RaiseAheadAsync calls
                // made inside the work write directly.
                inMatterResult = TransferringWriterOwner(() => inMatter(session, decoded, context, token));
            }
            catch (JsonException failed)
            {
                // A JSON failure during in-matter work is rethrown as whatever
                // MatterStore.Incompatible builds from it and session.WrittenBy.
                throw MatterStore.Incompatible(failed, session.WrittenBy);
            }

            // The result is guarded on the session too, together with the session's matter id and
            // revision; the off-matter path passes null for these.
            return Answer(
                Guard(name, found.Shape, request, inMatterResult, (session.MatterId, session.Revision)),
                context,
                deliver);
        }
    }

    private static BindAnswer Answer(byte[] result, BindQueryContext context, Action<BindAnswer>? deliver)
    {
        var answer = new BindAnswer(result, context.Events);
        // On the in-matter path this runs inside RunAsync, so the frames are written before the
        // session call completes.
        deliver?.Invoke(answer);

        return answer;
    }

    // a result is checked against the shape the query itself declares; a query with no response answers
    // with nothing
    private byte[]? Guard(
        string name,
        BindQueryShape shape,
        ReadOnlyMemory<byte> request,
        object? result,
        (string MatterId, long Revision)? view)
    {
        // The result is serialized with the schema's declared response type rather than its
        // runtime type, and only those bytes and the raw request reach the guard.
        return shape.Response is null
            ? null
            : guard.Guard(
                name,
                request.Span,
                view,
                JsonSerializer.SerializeToUtf8Bytes(result, shape.Response, BindJson.Options));
    }

    private static void GuardSize(string name, ReadOnlyMemory<byte> request)
    {
        // For example, a 150000-byte body for a name outside HostOwned is rejected with bytes
        // 150000 and limit 102400, while the same body for "sources.pick" goes through.
        if (request.Length > 102400 && !HostOwned.Contains(name))
        {
            throw new BindQueryException(
                "payloadTooLarge",
                new Dictionary<string, object?> { ["bytes"] = request.Length, ["limit"] = 102400 }
            );
        }
    }

    private static object? Decode(string name, Type? payload, ReadOnlyMemory<byte> json)
    {
        if (payload is null)
        {
            return null;
        }

        try
        {
            // An empty body, or one that decodes to JSON null, falls through to invalidRequest
            // just like malformed JSON does.
            if (!json.IsEmpty && JsonSerializer.Deserialize(json.Span, payload, BindJson.Options) is { } decoded)
            {
                return decoded;
            }
        }
        catch (Exception failure) when (failure is JsonException or NotSupportedException)
        {
            // falls through to the same rejection a refused encoding produces
        }

        // Commands use this helper too, so their rejections carry the name under the "query" key.
        throw new BindQueryException("invalidRequest", Missing(name));
    }

    private static Dictionary<string, object?> Missing(string name)
        => new() { ["query"] = name };

    /// <summary>
    /// Builds the rejection body: the error key, plus "params" only when the exception carried
    /// parameters.
    /// </summary>
    private static JsonObject Drop(BindQueryException rejection)
    {
        var drop = new JsonObject { ["key"] = rejection.Key };
        if (rejection.Parameters is not null)
        {
            drop["params"] = JsonSerializer.SerializeToNode(rejection.Parameters, BindJson.Options);
        }

        return drop;
    }

    private void Register<TRequest, TResponse>(
        string query,
        Func<object?, BindQueryContext, CancellationToken, Task<object?>>? offMatter,
        Func<IMatterSession, object?, BindQueryContext, CancellationToken, object?>? inMatter)
    {
        if (!BindBridgeTable.Queries.TryGetValue(query, out var shape))
        {
            throw new ArgumentException($"{query} is not a schema query", nameof(query));
        }

        // A handler may take a raw JsonObject instead of the schema type, but only when the query
        // has a request at all. Decode then parses into JsonObject.
        var raw = typeof(TRequest) == typeof(JsonObject) && shape.Request is not null;
        if ((!raw && typeof(TRequest) != (shape.Request ?? typeof(object))) ||
            typeof(TResponse) != (shape.Response ?? typeof(object)))
        {
            throw new ArgumentException(
                $"{query} takes {shape.Request?.Name ?? "nothing"} and answers {shape.Response?.Name ?? "nothing"}",
                nameof(query));
        }

        // As with commands, registering a query name twice throws from Dictionary.Add.
        queryHandlers.Add(query, new QueryHandler(shape, raw ? typeof(JsonObject) : shape.Request, offMatter, inMatter));
    }

    private T TransferringWriterOwner<T>(Func<T> body)
    {
        // The previous value is saved and restored in finally, so nested calls, even across two
        // routers, leave the outer marker in place when they return or throw.
        var previous = current;
        current = this;
        try
        {
            return body();
        }
        finally
        {
            current = previous;
        }
    }

    private void Locked(Action body)
        => TransferringWriterOwner<bool>(() =>
        {
            body();
            return true;
        });

    // unbounded, so this never stalls the read path
    private bool WriteOutbound(BindOutbound message)
    {
        return outbound.Writer.TryWrite(message);
    }

    private bool Deliver(IEnumerable<BindOutbound> raised)
    {
        // WriteOutbound is called before && so that every frame is written even after one fails.
        // For example, results true, false, true write all three frames and return false.
        return raised.Aggregate(true, (answered, frame) => WriteOutbound(frame) && answered);
    }

    private sealed record QueryHandler(
        BindQueryShape Shape,
        Type? Request,
        Func<object?, BindQueryContext, CancellationToken, Task<object?>>? OffMatter,
        Func<IMatterSession, object?, BindQueryContext, CancellationToken, object?>? InMatter);

    /// <summary>
    /// Run receives a null session when a command arrives with no matter open.
    /// </summary>
    private sealed record CommandHandler(Type? Payload, Action<IMatterSession?, object?, BindQueryContext> Run);
}
