using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;
namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// One history entry of an operation, in the engine-internal form persisted in an operation's history column.
/// <see cref="Row"/> / <see cref="FromRow"/> convert to and from a <c>history_json</c> row, and
/// <see cref="Rest"/> carries every per-transition payload key that the typed fields do not own.
/// </summary>
/// <param name="Transition">What happened: staged, withdrawn, amended, reconsidered, applied, undone/redone,
/// discarded.</param>
/// <param name="Actor">Who did it.</param>
/// <param name="At">Timestamp of the entry.</param>
/// <param name="TxId">The transaction id this step is recorded with.</param>
/// <param name="TxKind">The kind of move ("stage"/"undo"/"redo"/...), or <c>null</c>.</param>
/// <param name="Rest">Every per-transition payload key the typed fields do not own — e.g. <c>"amended"</c> or
/// <c>"carried"</c>, read through <see cref="Amended"/> and <see cref="Carried"/>.</param>
internal sealed record Rec(string Transition, string Actor, string At, long TxId, string? TxKind, JsonObject? Rest)
{
    /// <summary>
    /// The remaining payload as an unparsed JSON string, for rows read straight off the table; it is parsed only when
    /// <see cref="Rest"/> is first read.
    /// </summary>
    private string? Json;

    /// <summary>
    /// The constructor's Rest argument lands here. FromRow passes null, so a row-read record keeps
    /// only Json until Rest is first read.
    /// </summary>
    private JsonObject? rest = Rest;

    /// <summary>The remaining per-transition payload keys (JSON) — parsed from <see cref="Json"/> on first access and
    /// cached.</summary>
    public JsonObject? Rest
    {
        // Parses Json at most once and caches the result. If both are null it returns null on
        // every read. Once parsed, Row re-serialises the payload rather than passing Json through,
        // so an empty object becomes null.
        get => rest ??= Json is null ? null : JsonNode.Parse(Json)!.AsObject();
        // A set value takes precedence over any Json, and Row writes it instead.
        init => rest = value;
    }

    /// <summary>The <c>Rest["amended"]</c> payload (JSON).</summary>
    public JsonObject? Amended => Rest?["amended"] as JsonObject;

    /// <summary>The <c>Rest["carried"]</c> payload (JSON).</summary>
    public JsonObject? Carried => Rest?["carried"] as JsonObject;

    /// <summary>This record as a <c>history_json</c> row, in stream position <paramref name="idx"/> of op
    /// <paramref name="opId"/>'s history.</summary>
    public HistoryRow Row(string opId, int idx) =>
        new(opId, idx, TxId, TxKind, Transition, Actor, At,
            // A parsed payload is serialised with SnapshotJson.Options (an empty one as null); a payload that was
            // never parsed passes its original Json straight through.
            rest is { } ? rest.Count > 0 ? rest.ToJsonString(SnapshotJson.Options) : null : Json);

    /// <summary>Parse a <c>history_json</c> row back into a record - deferring the JSON payload's parse until a
    /// <see cref="Rest"/> read actually needs it.</summary>
    public static Rec FromRow(HistoryRow h) => new(h.Transition, h.Actor, h.At, h.TxId, h.TxKind, null) { Json = h.Json };
}
