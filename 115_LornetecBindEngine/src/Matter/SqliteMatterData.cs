/*
 * Keeps snapshot rows, their base shadows, removal tombstones, meta key/values, an op log with
 * per-op history, transactions and matter records in one SQLite connection. Each write first calls
 * the writing delegate and stores the value it returns as the row's revision, so a reader can
 * later ask for rows or tombstones with a revision above a mark. Every query funnels through Run,
 * which looks up the cached prepared statement for the SQL text, binds parameters by their
 * resolved indexes, steps through the rows, then resets. Dispose releases the cached statements
 * but leaves the connection to its owner.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;


namespace Lornetec.Bind.Engine.Matter;

/// <summary>
/// The SQLite matter backing: one connection, statements prepared once and cached by
/// their text. Every write is stamped with the edit clock value captured when the
/// transaction begins, so a job can mark its start and diff what the user wrote
/// while it ran.
/// </summary>
internal sealed class SqliteMatterData : ISnapshotStore, IOpLog, IDisposable
{
    /// <summary>
    /// Run reads its native handle on every call; Dispose never closes it, so the caller owns its
    /// lifetime.
    /// </summary>
    private SqliteConnection connection;
    /// <summary>
    /// Called once at the start of each write; Put, Remove, PutBase, BeginTx and PutTx store its
    /// result as the revision, while the other writes call it and discard the result.
    /// </summary>
    private Func<long> writing;

    /// <summary>
    /// Maps SQL text to its prepared statement and to the bind index of each parameter, in the
    /// order the first call passed them, so later calls with the same text must pass the same names
    /// in the same order.
    /// </summary>
    private readonly Dictionary<string, (sqlite3_stmt, int[])> statements =
        new(StringComparer.Ordinal);

    public SqliteMatterData(SqliteConnection connection, Func<long> writing)
    {
        this.connection = connection;
        this.writing = writing;
    }

    /// <summary>
    /// A null since becomes -1, so every row with a non-negative revision is returned; with since
    /// 5, only rows stamped 6 or later come back. The table name is spliced into the text, so each
    /// entity gets its own cached statement.
    /// </summary>
    public IReadOnlyList<SnapshotRow> Rows(SnapshotEntity entity, long? since = null) =>
        Query(
            $"SELECT owner, id, parent, idx, revision, json FROM {entity.Table}"
            + " WHERE revision > $since ORDER BY owner, parent, idx",
            ReadRow,
            ("$since", since ?? -1)
        );

    /// <summary>
    /// Same as Rows, limited to one owner, so the order only needs parent then idx.
    /// </summary>
    public IReadOnlyList<SnapshotRow> RowsOf(
        SnapshotEntity entity,
        string owner,
        long? since = null
    ) =>
        Query(
            $"SELECT owner, id, parent, idx, revision, json FROM {entity.Table}"
            + " WHERE owner = $owner AND revision > $since ORDER BY parent, idx",
            ReadRow,
            ("$owner", owner),
            ("$since", since ?? -1)
        );

    /// <summary>
    /// Lists ids across all owners, ordered by idx alone.
    /// </summary>
    public IReadOnlyList<string> Ids(SnapshotEntity entity) =>
        Query($"SELECT id FROM {entity.Table} ORDER BY idx", r => Text(r, 0));

    /// <summary>
    /// The default owner "" matches rows written with the default owner. Returns null when nothing
    /// matches, and SingleOrDefault throws if more than one row does.
    /// </summary>
    public SnapshotRow? Get(SnapshotEntity entity, string id, string owner = "") =>
        Query(
            $"SELECT owner, id, parent, idx, revision, json FROM {entity.Table}"
            + " WHERE owner = $owner AND id = $id",
            ReadRow,
            ("$owner", owner),
            ("$id", id)
        )
            .SingleOrDefault();

    /// <summary>
    /// Unlike Rows, since is required, and tombstones come back in revision order, so the caller
    /// sees removals in the order they happened.
    /// </summary>
    public IReadOnlyList<SnapshotTombstone> Removed(SnapshotEntity entity, long since) =>
        Query(
            "SELECT owner, id, revision FROM removed WHERE entity = $entity"
            + " AND revision > $since ORDER BY revision, owner, id",
            r => new SnapshotTombstone(Text(r, 0), Text(r, 1), Long(r, 2)),
            ("$entity", entity.Name),
            ("$since", since)
        );

    // Stamp the row with the clock value captured when the transaction began.
    public void Put(
        SnapshotEntity entity,
        string id,
        string? parent,
        int idx,
        string json,
        string owner = ""
    )
    {
        // Taken before the insert, so the row and any later writes in the same transaction can
        // share the clock value.
        var revision = writing();
        Execute(
            $"INSERT OR REPLACE INTO {entity.Table}"
                + " (owner, id, parent, idx, revision, json)"
                + " VALUES ($owner, $id, $parent, $idx, $revision, $json)",
            ("$owner", owner),
            ("$id", id),
            ("$parent", parent),
            ("$idx", idx),
            ("$revision", revision),
            ("$json", json)
        );

        // Re-adding a removed id revives it.
        Execute(
            "DELETE FROM removed WHERE entity = $entity AND owner = $owner AND id = $id",
            ("$entity", entity.Name),
            ("$owner", owner),
            ("$id", id)
        );
    }

    // Drop the row and tombstone it so the stream reports the removed id.
    public bool Remove(SnapshotEntity entity, string id, string owner = "")
    {
        // The clock is read even when no row turns out to exist.
        var revision = writing();
        var getting = Execute(
            $"DELETE FROM {entity.Table} WHERE owner = $owner AND id = $id",
            ("$owner", owner),
            ("$id", id)
        );
        // Execute returns sqlite3_changes for the DELETE; zero means no live row, so no tombstone
        // is written and the caller gets false.
        if (getting == 0)
            return false;

        // The tombstone carries the revision captured above, so Removed with any lower since
        // reports it.
        Execute(
            "INSERT OR REPLACE INTO removed (entity, owner, id, revision)"
                + " VALUES ($entity, $owner, $id, $revision)",
            ("$entity", entity.Name),
            ("$owner", owner),
            ("$id", id),
            ("$revision", revision)
        );
        return true;
    }

    /// <summary>
    /// Read-modify-write one live row and its base shadow.
    /// A null from the change removes that row.
    /// </summary>
    public void Bake(
        SnapshotEntity entity,
        string id,
        Func<JsonObject, JsonObject?> change,
        string owner = ""
    )
    {
        // A missing row gives null, and ReadJson(null) passes that null straight into change.
        var row = Get(entity, id, owner);
        var changed = change(ReadJson(row)!);
        // A row that did not exist is appended after every row of the entity across all owners:
        // with 3 rows it gets idx 3. A null result for a missing row reaches Remove, which returns
        // false and writes no tombstone.
        if (changed != null)
            Put(entity, id, row?.Parent, row?.Idx ?? Rows(entity).Count, changed.ToJsonString(SnapshotJson.Options), owner);
        else
            Remove(entity, id, owner);

        // The base is a shadow — it never reports and never tombstones; it only
        // follows a baked row.
        var row0 = BaseRows(entity).SingleOrDefault(r => r.Owner == owner && r.Id == id);
        // change runs a second time, now on the base row, so it must give the right answer when
        // called twice and when given null.
        var changed0 = change(ReadJson(row0)!);
        if (changed0 != null)
        {
            // A new base row is appended after all base rows, the same way as the live row above.
            PutBase(
                entity, id, row0?.Parent, row0?.Idx ?? BaseRows(entity).Count,
                changed0.ToJsonString(SnapshotJson.Options), owner
            );
            return;
        }

        // Unlike Remove, the base row is deleted without a tombstone.
        Execute(
            $"DELETE FROM {entity.BaseTable} WHERE owner = $owner AND id = $id",
            ("$owner", owner),
            ("$id", id)
        );
    }

    /// <summary>
    /// Reads every base row for all owners, with no revision filter.
    /// </summary>
    public IReadOnlyList<SnapshotRow> BaseRows(SnapshotEntity entity) =>
        Query(
            $"SELECT owner, id, parent, idx, revision, json FROM {entity.BaseTable}"
            + " ORDER BY owner, parent, idx",
            ReadRow
        );

    // A shadow row stamps the clock and carries no tombstone — the base is invisible.
    public void PutBase(
        SnapshotEntity entity,
        string id,
        string? parent,
        int idx,
        string json,
        string owner = ""
    )
    {
        // The shadow row still gets a clock value, but no tombstone is cleared or written.
        var revision = writing();
        Execute(
            $"INSERT OR REPLACE INTO {entity.BaseTable}"
                + " (owner, id, parent, idx, revision, json)"
                + " VALUES ($owner, $id, $parent, $idx, $revision, $json)",
            ("$owner", owner),
            ("$id", id),
            ("$parent", parent),
            ("$idx", idx),
            ("$revision", revision),
            ("$json", json)
        );
    }

    /// <summary>
    /// Reads the clock without using the value, then empties the base table of each entity in
    /// SnapshotEntities.All.
    /// </summary>
    public void ClearBase()
    {
        writing();
        foreach (var entity in SnapshotEntities.All)
            Execute($"DELETE FROM {entity.BaseTable}");
    }

    /// <summary>
    /// Null when the key is absent.
    /// </summary>
    internal string? Meta(string key) =>
        Query(
                "SELECT value FROM meta WHERE key = $key",
                static r => Text(r, 0),
                ("$key", key)
            )
            .SingleOrDefault();

    internal IReadOnlyList<(string Key, string Value)> MetaRows() =>
        Query("SELECT key, value FROM meta ORDER BY key", r => (Text(r, 0), Text(r, 1)));

    /// <summary>
    /// A null value deletes the key instead of storing a null.
    /// </summary>
    internal void WriteMeta(string key, string? value)
    {
        if (value == null)
        {
            Execute("DELETE FROM meta WHERE key = $key", ("$key", key));
            return;
        }

        Execute(
            "INSERT OR REPLACE INTO meta (key, value) VALUES ($key, $value)",
            ("$key", key),
            ("$value", value)
        );
    }

    // ---- IOpLog: ops --------------------------------------------------------------

    public IReadOnlyList<OpRow> Ops() =>
        Query(
            "SELECT id, seq, scope, scope_key, document_id, source_version, page, bundle_id,"
            + " kind, payload, summary, origin, group_id, reach, batch_id, mark_id, note, baked,"
            + " state, made FROM ops ORDER BY seq",
            ReadOp
        );

    /// <summary>
    /// Each of these op queries must keep the twenty columns in the order ReadOp reads them.
    /// </summary>
    public IReadOnlyList<OpRow> OpsInScope(string scope, string scopeKey) =>
        Query(
            "SELECT id, seq, scope, scope_key, document_id, source_version, page, bundle_id,"
            + " kind, payload, summary, origin, group_id, reach, batch_id, mark_id, note, baked,"
            + " state, made FROM ops WHERE scope = $scope AND scope_key = $key ORDER BY seq",
            ReadOp,
            ("$scope", scope),
            ("$key", scopeKey)
        );

    public IReadOnlyList<OpRow> OpsInGroup(string groupId) =>
        Query(
            "SELECT id, seq, scope, scope_key, document_id, source_version, page, bundle_id,"
            + " kind, payload, summary, origin, group_id, reach, batch_id, mark_id, note, baked,"
            + " state, made FROM ops WHERE group_id = $group ORDER BY seq",
            ReadOp,
            ("$group", groupId)
        );

    public IReadOnlyList<OpRow> OpsInState(string state) =>
        Query(
            "SELECT id, seq, scope, scope_key, document_id, source_version, page, bundle_id,"
            + " kind, payload, summary, origin, group_id, reach, batch_id, mark_id, note, baked,"
            + " state, made FROM ops WHERE state = $state ORDER BY seq",
            ReadOp,
            ("$state", state)
        );

    /// <summary>
    /// Null when no op has this id.
    /// </summary>
    public OpRow? Op(string id) =>
        Query(
                "SELECT id, seq, scope, scope_key, document_id, source_version, page, bundle_id,"
                + " kind, payload, summary, origin, group_id, reach, batch_id, mark_id, note,"
                + " baked, state, made FROM ops WHERE id = $id",
                ReadOp,
                ("$id", id)
            )
            .SingleOrDefault();

    /// <summary>
    /// Gives 1 for an empty table, otherwise one more than the highest seq (highest 7 gives 8).
    /// Nothing is reserved, so two calls before a PutOp return the same number.
    /// </summary>
    public long NextSeq() =>
        Scalar("SELECT COALESCE(MAX(seq), 0) + 1 FROM ops");

    /// <summary>
    /// Upsert on id: an existing op has every column overwritten by the new values, seq included.
    /// </summary>
    public void PutOp(OpRow op)
    {
        writing();
        Execute(
            "INSERT INTO ops (id, seq, scope, scope_key, document_id, source_version, page,"
                + " bundle_id, kind, payload, summary, origin, group_id, reach, batch_id,"
                + " mark_id, note, baked, state, made) VALUES ($id, $seq, $scope, $scopeKey,"
                + " $documentId, $sourceVersion, $page, $bundleId, $kind, $payload, $summary,"
                + " $origin, $groupId, $reach, $batchId, $markId, $note, $baked, $state, $made)"
                + " ON CONFLICT (id) DO UPDATE SET seq = excluded.seq, scope = excluded.scope,"
                + " scope_key = excluded.scope_key, document_id = excluded.document_id,"
                + " source_version = excluded.source_version, page = excluded.page,"
                + " bundle_id = excluded.bundle_id, kind = excluded.kind,"
                + " payload = excluded.payload, summary = excluded.summary,"
                + " origin = excluded.origin, group_id = excluded.group_id,"
                + " reach = excluded.reach, batch_id = excluded.batch_id,"
                + " mark_id = excluded.mark_id, note = excluded.note, baked = excluded.baked,"
                + " state = excluded.state, made = excluded.made",
            ("$id", op.Id),
            ("$seq", op.Seq),
            ("$scope", op.Scope),
            ("$scopeKey", op.ScopeKey),
            ("$documentId", op.DocumentId),
            ("$sourceVersion", op.SourceVersion),
            ("$page", op.Page),
            ("$bundleId", op.BundleId),
            ("$kind", op.Kind),
            ("$payload", op.PayloadJson),
            ("$summary", op.Summary),
            ("$origin", op.Origin),
            ("$groupId", op.GroupId),
            ("$reach", op.ReachJson),
            ("$batchId", op.BatchId),
            ("$markId", op.MarkId),
            ("$note", op.Note),
            ("$baked", op.Baked),
            ("$state", op.State),
            ("$made", op.Made)
        );
    }

    /// <summary>
    /// The op's history records are deleted first, so none are left pointing at an op id that is
    /// gone.
    /// </summary>
    public void RemoveOp(string id)
    {
        writing();
        Execute("DELETE FROM records WHERE op_id = $id", ("$id", id));
        Execute("DELETE FROM ops WHERE id = $id", ("$id", id));
    }

    /// <summary>
    /// An unknown id updates nothing and raises no error.
    /// </summary>
    public void PutOpState(string id, string state)
    {
        writing();
        Execute(
            "UPDATE ops SET state = $state WHERE id = $id",
            ("$state", state),
            ("$id", id)
        );
    }

    // ---- IOpLog: history records and transactions ---------------------------------

    public IReadOnlyList<HistoryRow> History() =>
        Query(
            "SELECT op_id, idx, tx_id, tx_kind, transition, actor, at, json FROM records"
            + " ORDER BY op_id, idx",
            ReadHistory
        );

    /// <summary>
    /// Records of one op in their idx order.
    /// </summary>
    public IReadOnlyList<HistoryRow> HistoryOf(string opId) =>
        Query(
            "SELECT op_id, idx, tx_id, tx_kind, transition, actor, at, json FROM records"
            + " WHERE op_id = $op ORDER BY idx",
            ReadHistory,
            ("$op", opId)
        );

    /// <summary>
    /// All records written under one transaction id, grouped by op.
    /// </summary>
    public IReadOnlyList<HistoryRow> HistoryInTx(long txId) =>
        Query(
            "SELECT op_id, idx, tx_id, tx_kind, transition, actor, at, json FROM records"
            + " WHERE tx_id = $tx ORDER BY op_id, idx",
            ReadHistory,
            ("$tx", txId)
        );

    /// <summary>
    /// A plain insert, so the caller supplies idx and the transaction id.
    /// </summary>
    public void AppendHistory(HistoryRow record)
    {
        writing();
        Execute(
            "INSERT INTO records (op_id, idx, tx_id, tx_kind, transition, actor, at, json)"
                + " VALUES ($op, $idx, $tx, $txKind, $transition, $actor, $at, $json)",
            ("$op", record.OpId),
            ("$idx", record.Idx),
            ("$tx", record.TxId),
            ("$txKind", record.TxKind),
            ("$transition", record.Transition),
            ("$actor", record.Actor),
            ("$at", record.At),
            ("$json", record.Json)
        );
    }

    /// <summary>
    /// The new id is one more than the highest, or 1 when the table is empty; it is not reserved
    /// before the insert.
    /// </summary>
    public long BeginTx(string kind, string at)
    {
        // The transaction and its records share one clock value.
        var revision = writing();
        var id = Scalar("SELECT COALESCE(MAX(id), 0) + 1 FROM tx");
        Execute(
            "INSERT INTO tx (id, revision, kind, at) VALUES ($id, $revision, $kind, $at)",
            ("$id", id),
            ("$revision", revision),
            ("$kind", kind),
            ("$at", at)
        );
        return id;
    }

    /// <summary>
    /// Writes the transaction under the caller's id, replacing any row with that id and stamping a
    /// fresh revision.
    /// </summary>
    public void PutTx(long id, string kind, string at)
    {
        var revision = writing();
        Execute(
            "INSERT OR REPLACE INTO tx (id, revision, kind, at) VALUES ($id, $revision, $kind, $at)",
            ("$id", id),
            ("$revision", revision),
            ("$kind", kind),
            ("$at", at)
        );
    }

    // ---- IOpLog: the matter text's records ----------------------------------------

    public IReadOnlyList<MatterRecordRow> MatterRecords() =>
        Query(
            "SELECT id, idx, json FROM matter_records ORDER BY idx",
            r => new MatterRecordRow(Text(r, 0), Int(r, 1), Text(r, 2))
        );

    /// <summary>
    /// A plain insert; the caller supplies idx, which MatterRecords orders by.
    /// </summary>
    public void AppendMatterRecord(MatterRecordRow record)
    {
        writing();
        Execute(
            "INSERT INTO matter_records (id, idx, json) VALUES ($id, $idx, $json)",
            ("$id", record.Id),
            ("$idx", record.Idx),
            ("$json", record.Json)
        );
    }

    // ---- reading columns ------------------------------------------------------------

    private static SnapshotRow ReadRow(sqlite3_stmt r) =>
        new(Text(r, 0), Text(r, 1), TextOrNull(r, 2), Int(r, 3), Long(r, 4), Text(r, 5));

    /// <summary>
    /// Column positions match the op SELECT lists above; baked is stored as an integer, and any
    /// nonzero value reads as true.
    /// </summary>
    private static OpRow ReadOp(sqlite3_stmt r) =>
        new(
            Text(r, 0),
            Long(r, 1),
            Text(r, 2),
            Text(r, 3),
            TextOrNull(r, 4),
            IntOrNull(r, 5),
            IntOrNull(r, 6),
            TextOrNull(r, 7),
            Text(r, 8),
            Text(r, 9),
            Text(r, 10),
            Text(r, 11),
            TextOrNull(r, 12),
            TextOrNull(r, 13),
            TextOrNull(r, 14),
            TextOrNull(r, 15),
            TextOrNull(r, 16),
            Long(r, 17) != 0,
            Text(r, 18),
            TextOrNull(r, 19)
        );

    /// <summary>
    /// Column positions match the records SELECT lists.
    /// </summary>
    private static HistoryRow ReadHistory(sqlite3_stmt r) =>
        new(
            Text(r, 0),
            Int(r, 1),
            Long(r, 2),
            TextOrNull(r, 3),
            Text(r, 4),
            Text(r, 5),
            Text(r, 6),
            TextOrNull(r, 7)
        );

    /// <summary>
    /// Used for columns the records treat as required; nullable columns go through TextOrNull.
    /// </summary>
    private static string Text(sqlite3_stmt r, int column) =>
        raw.sqlite3_column_text(r, column).utf8_to_string();

    /// <summary>
    /// Checks the storage type first, so a SQL NULL becomes null rather than going through the text
    /// conversion.
    /// </summary>
    private static string? TextOrNull(sqlite3_stmt r, int column) =>
        raw.sqlite3_column_type(r, column) != raw.SQLITE_NULL ? Text(r, column) : null;

    /// <summary>
    /// sqlite3_column_int returns a 32-bit int, so values outside that range do not come back
    /// intact.
    /// </summary>
    private static int Int(sqlite3_stmt r, int column) =>
        raw.sqlite3_column_int(r, column);

    /// <summary>
    /// Used for document source version and page, which may be absent.
    /// </summary>
    private static int? IntOrNull(sqlite3_stmt r, int column) =>
        raw.sqlite3_column_type(r, column) != raw.SQLITE_NULL ? Int(r, column) : null;

    private static long Long(sqlite3_stmt r, int column) =>
        raw.sqlite3_column_int64(r, column);

    // ---- running statements ---------------------------------------------------------

    private int Run(
        string sql,
        Action<sqlite3_stmt>? read,
        (string Name, object? Value)[] parameters
    )
    {
        // The native handle that both prepare and the change count use.
        var db = connection.Handle;
        // On a miss the statement is compiled and each parameter name resolved once; an unknown
        // name resolves to 0, which SQLite rejects when binding, and Check throws.
        if (!statements.TryGetValue(sql, out var cached))
        {
            Check(raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt prepared), db);
            cached = (
                prepared,
                parameters.Select(p => raw.sqlite3_bind_parameter_index(prepared, p.Name)).ToArray()
            );
            // The indexes cached here come from this first call's parameter order.
            statements[sql] = cached;
        }

        var (statement, indexes) = cached;
        try
        {
            // Binds every parameter on each call, so no value from a previous run is left in the
            // cached statement.
            for (var i = 0; i < parameters.Length; i++)
            {
                var value = parameters[i].Value;
                // bool binds as 0 or 1, and int and long both bind as 64-bit integers; any other
                // type throws ArgumentException naming the parameter.
                var rc = value switch
                {
                    null => raw.sqlite3_bind_null(statement, indexes[i]),
                    string text => raw.sqlite3_bind_text(statement, indexes[i], text),
                    bool flag => raw.sqlite3_bind_int64(statement, indexes[i], flag ? 1 : 0),
                    int number => raw.sqlite3_bind_int64(statement, indexes[i], number),
                    long number => raw.sqlite3_bind_int64(statement, indexes[i], number),
                    _ => throw new ArgumentException(
                        "no binding for " + value.GetType().Name,
                        parameters[i].Name
                    ),
                };
                Check(rc, db);
            }

            int step;
            // read sees the statement while it sits on each result row, so it must copy the values
            // out before the next step.
            while ((step = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
                read?.Invoke(statement);
            // Any code other than a row or done reaches Check, which throws because it is not
            // SQLITE_OK.
            if (step != raw.SQLITE_DONE)
                Check(step, db);

            // The connection's count of rows changed by the most recent insert, update or delete;
            // only Execute callers use it.
            return raw.sqlite3_changes(db);
        }
        finally
        {
            // Runs even after a throw, so the cached statement can be stepped again on the next
            // call.
            raw.sqlite3_reset(statement);
            raw.sqlite3_clear_bindings(statement);
        }
    }

    /// <summary>
    /// Collects one T per result row, in the order the SQL returns them.
    /// </summary>
    private List<T> Query<T>(
        string sql,
        Func<sqlite3_stmt, T> read,
        params (string Name, object? Value)[] parameters
    )
    {
        var rows = new List<T>();
        Run(sql, r => rows.Add(read(r)), parameters);
        return rows;
    }

    /// <summary>
    /// Single throws unless there is exactly one row; the COALESCE aggregates used here always
    /// return one.
    /// </summary>
    private long Scalar(string sql) =>
        Query(sql, r => Long(r, 0)).Single();

    /// <summary>
    /// Returns the count of changed rows, which Remove uses to decide whether to tombstone.
    /// </summary>
    private int Execute(string sql, params (string Name, object? Value)[] parameters) =>
        Run(sql, null, parameters);

    /// <summary>
    /// Disposes each cached statement and empties the cache; the connection stays open.
    /// </summary>
    public void Dispose()
    {
        foreach (var (statement, _) in statements.Values)
            statement.Dispose();
        statements.Clear();
    }

    /// <summary>
    /// A null row gives null; stored JSON that is not an object makes AsObject throw.
    /// </summary>
    internal static JsonObject? ReadJson(SnapshotRow? row) =>
        row is null ? null : JsonNode.Parse(row.Json)!.AsObject();

    /// <summary>
    /// Any code other than SQLITE_OK becomes a SqliteException carrying the connection's error
    /// message.
    /// </summary>
    private static void Check(int rc, sqlite3 db)
    {
        if (rc != raw.SQLITE_OK)
            SqliteException.ThrowExceptionForRC(rc, db);
    }
}
