/*
 * Holds a snapshot row with optional parent and JSON, plus a smaller tombstone record.
 */
namespace Lornetec.Bind.Engine.Matter;

public sealed record SnapshotRow(string Owner, string Id, string? Parent, int Idx, long Revision, string Json);

public sealed record SnapshotTombstone(string Owner, string Id, long Revision);
