/*
 * Records events raised while a query runs and defines the messages the engine sends out. Raise
 * turns each payload into a JSON snapshot, reports it to any diagnostics observer and appends it
 * in raise order.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Bridge;

public sealed class BindQueryContext
{
    private readonly List<EventRaised> _events = new();

    /// <summary>
    /// Exposes the live list rather than a copy, so later Raise calls show up through it.
    /// </summary>
    internal IReadOnlyList<EventRaised> Events => _events;

    public void Raise<T>(string name, T payload) => _events.Add(Event(name, payload));

    internal static EventRaised Event<T>(string name, T payload)
    {
        // Serializing here snapshots the payload, so later changes to the caller's object don't
        // alter the recorded event.
        var evt = new EventRaised(name, JsonSerializer.SerializeToNode(payload, BindJson.Options)!);
        Lornetec.Bind.Engine.Diagnostics.EngineDiagnostics.Observer?.EventRaised(name, evt.Payload);
        return evt;
    }
}

public abstract record BindOutbound;

public sealed record QueryResolved(string QueryId, byte[] Result) : BindOutbound;

public sealed record QueryRejected(string QueryId, JsonObject Error) : BindOutbound;

public sealed record EventRaised(string Name, JsonNode Payload) : BindOutbound;

public sealed record StateChanged(string Name, JsonNode Value) : BindOutbound;

public sealed record BindAnswer(byte[] Result, IReadOnlyList<EventRaised> Events);
