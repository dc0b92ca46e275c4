using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// Several operations sent as one.
internal sealed class Many : OperationKind<OperationPayloadsMany> {
    /// <summary>
    /// NotChildren includes this name, so a many cannot nest in a many. A payload without an ops
    /// array has no refusal.
    /// </summary>
    internal const string KindName = "many";

    /// Kinds that may not appear inside.
    internal static readonly IReadOnlySet<string> NotChildren =
        new HashSet<string>(StringComparer.Ordinal) { KindName, "group", "discardRevision" };

    /// The first refusal of the operations inside, if any.
    public override string? CheckSent(JsonNode? payload)
        => (payload?["ops"] as JsonArray ?? [])
            .Select(o => OperationRegistry.Find(o?["kind"] is JsonValue k ? k.ToString() : "")?.CheckSent(o?["payload"]))
            .FirstOrDefault(r => r is not null);
}
