/*
 * Describes one operation kind: its name, scopes and flags, and the checks it runs on a sent
 * payload, a node, a bundle and a reversal. It also covers normalising, the entry id, the batch
 * target and projection. The generic interface repeats most of these members with a typed payload
 * argument. The static classes name the group kind and the operation state strings.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

internal interface IOperationKind
{
    string Name { get; }
    IReadOnlyList<string> Scopes { get; }
    bool Redaction { get; }
    bool Projects { get; }
    bool OwnsState { get; }
    string CheckSent(JsonNode payload);
    bool KeepsSentPayload { get; }
    RefusalDto? Check(OperationCheck check);
    JsonObject Normalise(OperationCheck check);
    Checked CheckState(OperationCheck check, JsonObject bundle);
    string EntryId(JsonObject payload);
    RefusalDto? CheckNode(OperationCheck check, JsonObject node);
    Checked CheckBundle(OperationCheck check, JsonObject bundle);
    string BatchTarget(OperationEngine engine, Op op);
    void Project(Projection projection);
    RefusalDto? CheckReversal(OperationEngine engine, Op op, string to);
}

/// <summary>
/// TPayload is contravariant, so a kind written for a base payload type can stand where a derived
/// payload type is expected.
/// </summary>
internal interface IOperationKind<in TPayload> : IOperationKind
{
    RefusalDto? Check(OperationCheck check, TPayload payload);
    JsonObject Normalise(OperationCheck check, TPayload payload);
    Checked CheckState(OperationCheck check, JsonObject bundle, TPayload payload);
    string EntryId(TPayload payload);
    RefusalDto? CheckNode(OperationCheck check, JsonObject node, TPayload payload);
    Checked CheckBundle(OperationCheck check, JsonObject bundle, TPayload payload);
    string BatchTarget(OperationEngine engine, Op op, TPayload payload);
    void Project(Projection projection, TPayload payload);
}

internal static class KindNames
{
    public const string Group = "group";
}

/// <summary>Operation states.</summary>
internal static class T
{
    /// <summary>
    /// Nine operation states, each kept as a lowercase string.
    /// </summary>
    public const string Staged = "staged", Applied = "applied", Discarded = "discarded",
        Reconsidered = "reconsidered", Amended = "amended", Undone = "undone", Redone = "redone",
        Withdrawn = "withdrawn", Pending = "pending";
}
