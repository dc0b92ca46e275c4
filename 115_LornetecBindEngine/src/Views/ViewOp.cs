using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>One operation in a view detail document: the transaction row, its decoded reach,
/// the parsed payload, and its history.</summary>
internal sealed record ViewOp(OpRow Row, IReadOnlyList<HistoryRecord> History)
{
    private Reach? _reach;
    private JsonObject? _payload;

    /// <summary>
    /// A null ReachJson yields null and caches nothing; otherwise the decoded Reach is kept after
    /// the first read.
    /// </summary>
    public Reach? Reach => Row.ReachJson is null
        ? null
        : _reach ??= JsonSerializer.Deserialize<Reach>(Row.ReachJson, BindJson.Options);

    /// <summary>
    /// Parsed on the first read and kept; fails if PayloadJson is not a JSON object.
    /// </summary>
    public JsonObject Payload => _payload
        ??= JsonNode.Parse(Row.PayloadJson)!.AsObject();

    public string Id => Row.Id;
    public string Kind => Row.Kind;
    /// <summary>
    /// Scope is converted from its stored text on every read, not cached.
    /// </summary>
    public OperationScope Scope => ViewJson.Enum<OperationScope>(Row.Scope);
    public string? DocumentId => Row.DocumentId;
    public int? SourceVersion => Row.SourceVersion;
    public int? Page => Row.Page;
    public string? BundleId => Row.BundleId;
    public string? GroupId => Row.GroupId;
    public string? BatchId => Row.BatchId;
    public string? MarkId => Row.MarkId;
    public string? Summary => Row.Summary;
    public bool IsGroup => Row.Kind == "group";
    public bool IsRedaction => Row.Kind is "redactRects" or "redactImage" or "redactPage" or "redactObject";

    /// <summary>The payload's string value at <paramref name="key"/>, when present and a string.</summary>
    public string? PayloadString(string key)
        => Payload[key] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;
}
