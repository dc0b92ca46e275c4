using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Lornetec.Bind.Engine;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Types;
using Lornetec.Bind.UI.Shell.Licensing;
using Lornetec.Bind.UI.Shell.Telemetry;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Telemetry;
using Lornetec.WebFrame.Abstractions.Queries;
using Lornetec.WebFrame.Abstractions.Transport;
using Newtonsoft.Json.Linq;
using log4net;

namespace Lornetec.Bind.UI.Shell.Engine;

/// <summary>
/// Connects the in-process engine to the transport. Every query and command the page sends
/// that the host does not own itself is queued to the engine on an unbounded channel, so the
/// transport never waits on the engine; the engine's answers, events and states are drained
/// back to the page.
/// </summary>
public sealed class BindEngineHost : IAsyncDisposable
{
    static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    private readonly TransportHost _transport;
    private readonly BindBridgeRouter _router;
    private readonly ChannelReader<BindOutbound> _outbound;

    /// <summary>What the engine has said about each state, kept so a page that subscribes to the
    /// state again gets the last value.</summary>
    private readonly Dictionary<string, JToken?> _states = [];

    /// <summary>
    /// Holds only queries being timed, keyed by query id. Done removes the entry when the answer or
    /// rejection is sent.
    /// </summary>
    private readonly ConcurrentDictionary<string, (string Name, TelemetryTimer Timer)> _timed = new();

    /// <summary>
    /// Only PumpAsync reads this channel. The unbounded writer never makes a transport handler
    /// wait.
    /// </summary>
    private readonly Channel<Inbound> _inbound = Channel.CreateUnbounded<Inbound>(
        new UnboundedChannelOptions { SingleReader = true });

    private readonly CancellationTokenSource _stop = new();
    private readonly Task _pump;
    private readonly Task _drain;
    private readonly BindTelemetry? _telemetry;
    private readonly BindLicenceGate? _licence;

    /// <summary>
    /// Saves in flight (matter.save, matter.saveAs).
    /// </summary>
    private int _saving;
    /// <summary>
    /// Stays true while any save is between dispatch and completion. The count is changed with
    /// Interlocked from the pump and from Observe.
    /// </summary>
    public bool Saving => Volatile.Read(ref _saving) > 0;

    /// <summary>An inbound message, copied off the transport for the pump.</summary>
    private sealed record Inbound(string? QueryId, string Name, byte[] Payload,
        QueryContext? Alive = null);

    /// <summary>
    /// <paramref name="licence"/>, when given, is asked before each query reaches the engine;
    /// a denied query is rejected with 'notLicensed'.
    /// </summary>
    public BindEngineHost(
        TransportHost transport,
        BindBridgeRouter router,
        Task? ready = null,
        BindTelemetry? telemetry = null,
        BindLicenceGate? licence = null)
    {
        _licence = licence;
        _transport = transport;
        _telemetry = telemetry;
        _router = router;
        _outbound = router.ClaimOutbound();

        // Each query's context is tracked until the engine has finished with it.
        foreach (var query in BindBridgeTable.Queries.Keys.Except(BindBridgeRouter.HostOwned))
        {
            // The handler copies the payload and returns at once. The tracked context is released
            // by the licence refusal or by Observe.
            transport.OnQuery(query, (queryId, payload) =>
                _inbound.Writer.TryWrite(new Inbound(queryId, query, Bytes(payload),
                    QueryContext.Track(transport, queryId, query))));
        }
        foreach (var command in BindBridgeTable.Commands.Keys.Except(BindBridgeRouter.HostOwned))
            transport.OnCommand(command, payload =>
                _inbound.Writer.TryWrite(new Inbound(null, command, Bytes(payload))));

        // A page that subscribes to a state again is sent the value it last had.
        transport.OnSubscribe += (_, name) => Resubscribed(name);

        // Messages that arrive before ready completes wait in the channel until the pump starts
        // reading.
        _pump = Task.Run(() => PumpAsync(ready ?? Task.CompletedTask));
        _drain = Task.Run(DrainAsync);
    }

    public async ValueTask DisposeAsync()
    {
        // Completing the writer first stops new messages from being queued. Cancelling then ends
        // both loops even while they are waiting.
        _inbound.Writer.TryComplete();
        _stop.Cancel();
        await Task.WhenAll(_pump, _drain).ConfigureAwait(false);
        _stop.Dispose();
    }

    private async Task PumpAsync(Task ready)
    {
        // A failed startup is only logged. The queue is served either way.
        try { await ready.ConfigureAwait(false); }
        catch (Exception ex) { Log.Error("Engine host: startup failed; serving the engine anyway\n" + FailureCause.Of(ex)); }

        try
        {
            await foreach (var inbound in _inbound.Reader.ReadAllAsync(_stop.Token).ConfigureAwait(false))
            {
                // Checked before the engine hears of the query. A host with no gate wired
                // answers everyone.
                if (inbound.QueryId is { } gated && _licence is not null
                    && !await _licence.AllowsAsync(inbound.Name, _stop.Token).ConfigureAwait(false))
                {
                    // A refused query never reaches the timer, so it gets no telemetry record.
                    _transport.RejectQuery(gated, JsonSerializer.Serialize(new { error = "notLicensed" }));
                    // Observe never runs for this query, so its context is released here.
                    inbound.Alive?.Dispose();
                    continue;
                }

                // The timer runs from dispatch until the answer is sent back.
                if (_telemetry is { } telemetry && inbound.QueryId is { } timed
                    && BindTelemetryCatalogue.Ops.Contains(inbound.Name))
                {
                    _timed[timed] = (inbound.Name, TelemetryTimer.Start());
                }

                // Counted from before the engine sees it until the work has finished.
                var saving = inbound.Name is "matter.save" or "matter.saveAs";
                if (saving) Interlocked.Increment(ref _saving);

                var work = inbound.QueryId is not null
                    ? _router.DispatchAsync(inbound.QueryId, inbound.Name, inbound.Payload, _stop.Token)
                    : _router.CommandAsync(inbound.Name, inbound.Payload, _stop.Token);
                // Not awaited. The pump goes on to the next message while the engine works, and
                // Observe logs any failure.
                _ = Observe(work, inbound.Name, inbound.Alive, saving);
            }
        }
        catch (OperationCanceledException) when (_stop.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// The finally block always releases the query context and the save count, however the work
    /// ends.
    /// </summary>
    private async Task Observe(Task task, string name, QueryContext? alive, bool save)
    {
        try { await task.ConfigureAwait(false); }
        // A method declared to refuse: the page's error is the answer, not a defect.
        catch (BindQueryException ex) when (ex.Key is "notImplemented" or "matterNotOpen")
        { Log.Debug(name + ": " + ex.Key); }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Log.Error(name + " failed\n" + FailureCause.Of(ex));
            _telemetry?.Error(ex, "engine", name, true);
        }
        finally
        {
            alive?.Dispose();
            if (save) Interlocked.Decrement(ref _saving);
        }
    }

    private async Task DrainAsync()
    {
        try
        {
            await foreach (var message in _outbound.ReadAllAsync(_stop.Token).ConfigureAwait(false))
            {
                // A message that fails to send is logged, and draining goes on with the next one.
                try { Send(message); }
                catch (Exception ex)
                {
                    // Answers are logged by query id, events and states by name.
                    var id = message switch
                    {
                        QueryResolved q => q.QueryId,
                        QueryRejected q => q.QueryId,
                        EventRaised e => e.Name,
                        StateChanged s => s.Name,
                        _ => ""
                    };
                    Log.Error($"Engine host: could not send {message.GetType().Name} {id}\n{FailureCause.Of(ex)}");
                }
            }
        }
        catch (OperationCanceledException) when (_stop.IsCancellationRequested)
        {
        }
    }

    private void Send(BindOutbound message)
    {
        switch (message)
        {
            case QueryResolved resolved:
                _transport.ResolveQuery(resolved.QueryId,
                    resolved.Result is null ? null : Token(Encoding.UTF8.GetString(resolved.Result)));
                // Telemetry is taken after the answer has been sent.
                Done(resolved.QueryId, null, resolved.Result);
                break;

            case QueryRejected rejected:
                _transport.RejectQuery(rejected.QueryId, rejected.Error.ToJsonString());
                Done(rejected.QueryId, (string?)rejected.Error["key"]);
                break;

            case EventRaised raised:
                _transport.PushEvent(raised.Name, raised.Payload is null ? null : Token(raised.Payload.ToJsonString()));
                break;

            case StateChanged changed:
                var value = changed.Value is null ? null : Token(changed.Value.ToJsonString());
                // Storing and pushing under one lock means Resubscribed cannot push an older value
                // after a newer one has gone out.
                lock (_states)
                {
                    _states[changed.Name] = value;
                    _transport.PushState(changed.Name, value);
                }
                break;
        }
    }

    /// <summary>
    /// One counter and one duration per timed query, with the refusal key where the engine
    /// refused.
    /// </summary>
    private void Done(string queryId, string? refusal, byte[]? result = null)
    {
        // Queries that were never timed have no entry. TryRemove counts each query at most once.
        if (_telemetry is null || !_timed.TryRemove(queryId, out var timed)) return;

        // A refusal may also arrive as an answer value.
        refusal ??= RefusedIn(result);

        // internalError counts as a failure, any other key as a refusal.
        var outcome = refusal switch
        {
            "internalError" => "failed",
            null => "ok",
            _ => "refused",
        };
        _telemetry.OpDone(timed.Name, timed.Timer, outcome, refusal);
    }

    /// <summary>
    /// What an engine answer refuses, when it refuses by value: <c>{refused: key}</c>, or
    /// <c>{ok:false, errors:[...]}</c>. Null when the bytes say nothing of the kind.
    /// </summary>
    internal static string? RefusedIn(byte[]? result)
    {
        if (result is null) return null;
        try
        {
            // An answer that is not an object, such as an array or a scalar, is never a refusal.
            if (JsonNode.Parse(result) is not JsonObject answer) return null;

            // For example, {refused:"x"} gives "x".
            if (answer["refused"] is JsonValue by_value && by_value.TryGetValue<string>(out var key_of))
                return key_of;

            if (answer["ok"] is JsonValue v && v.TryGetValue<bool>(out var ok) && !ok)
            {
                // For example, {ok:false, errors:[{key:"k"}]} gives "k". An empty or keyless
                // errors array gives "refused". A non-string key throws InvalidOperationException,
                // which gives null.
                return (answer["errors"] as JsonArray)?.FirstOrDefault()?["key"]?.GetValue<string>() ?? "refused";
            }
            return null;
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            // Bytes that cannot be parsed count as no refusal, so the query is recorded as ok.
            return null;
        }
    }

    /// <summary>
    /// A fresh subscriber is sent the last value the engine reported for the state.
    /// </summary>
    private void Resubscribed(string name)
    {
        lock (_states)
        {
            // A name the engine has said nothing about has no state to push.
            if (_states.TryGetValue(name, out var value)) _transport.PushState(name, value);
        }
    }

    /// <summary>
    /// A missing or JSON null payload becomes zero bytes.
    /// </summary>
    private static byte[] Bytes(JToken? payload) => payload is null || payload.Type == JTokenType.Null
        ? []
        : Encoding.UTF8.GetBytes(payload.ToString(Newtonsoft.Json.Formatting.None));

    /// <summary>
    /// With date parsing off, date-like strings reach the page as the text the engine wrote, not as
    /// converted dates.
    /// </summary>
    private static JToken? Token(string json)
    {
        using var reader = new Newtonsoft.Json.JsonTextReader(new StringReader(json))
        {
            DateParseHandling = Newtonsoft.Json.DateParseHandling.None
        };
        return JToken.ReadFrom(reader);
    }
}
