/*
 * Stores JSON snapshot rows per entity, keyed by id and by an owner that defaults to empty, and
 * placed by parent and index. Bake rewrites a row's JSON through a function, removals are read
 * back as tombstones, and a separate base set has its own put, read and clear.
 */
using System.Text.Json.Nodes;

namespace Lornetec.Bind.Engine.Matter;

public interface ISnapshotStore
{
    IReadOnlyList<SnapshotRow> Rows(SnapshotEntity entity, long? since = null);
    IReadOnlyList<string> Ids(SnapshotEntity entity);
    IReadOnlyList<SnapshotRow> RowsOf(SnapshotEntity entity, string owner, long? since = null);
    SnapshotRow? Get(SnapshotEntity entity, string id, string owner = "");
    IReadOnlyList<SnapshotTombstone> Removed(SnapshotEntity entity, long since);
    void Put(SnapshotEntity entity, string id, string parent, int idx, string json, string owner = "");
    void Bake(SnapshotEntity entity, string id, Func<JsonObject, JsonObject> change, string owner = "");
    bool Remove(SnapshotEntity entity, string id, string owner = "");
    IReadOnlyList<SnapshotRow> BaseRows(SnapshotEntity entity);
    void PutBase(SnapshotEntity entity, string id, string parent, int idx, string json, string owner = "");
    void ClearBase();
}

public delegate void SnapshotRowWriter(SnapshotEntity entity, string id, string parent, int idx, string json, string owner);
