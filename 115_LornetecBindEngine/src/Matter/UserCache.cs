/*
 * Keeps a per-user SQLite store of working-copy rows, a recent list, named id counters and
 * per-path embedded-object counts. Every public call goes through Query or Exec, which take the
 * gate lock and build a command on the connection that Open creates lazily. The lock is reentrant,
 * so PutRecent and the rebuild path can nest calls on one thread. Attach opens the file, registers
 * the MATTER_PATH collation, runs quick_check and creates or widens the tables. If Attach fails
 * with either caught SQLite code, Open moves the files aside, attaches a fresh store and refills
 * copies and sequences from the leftCopies callback.
 */
using Lornetec.Bind.Worker.Contracts;
using log4net;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;


namespace Lornetec.Bind.Engine.Matter;

/// <summary>
/// The per-user working state: which of this user's working copies exist
/// (bookkeeping <c>open</c> per user), the <c>recent</c> list and id sequences, and pending
/// embedded-object counts. When the store is unreadable, copies and sequences are rebuilt from
/// the working copies, recent starts empty and counts are dropped.
/// </summary>
internal sealed class UserCache : IDisposable
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UserCache));
    /// <summary>
    /// Guards the connection and every command; nested calls on the same thread enter it again.
    /// </summary>
    private readonly Lock gate;
    private readonly string path;
    /// <summary>
    /// Supplies the copies to replay when the store is rebuilt; it is called under the lock.
    /// </summary>
    private readonly Func<IEnumerable<CopyRow>> leftCopies;
    /// <summary>
    /// Null until the first command, and again after Dispose.
    /// </summary>
    private SqliteConnection? connection;

    public UserCache(string path, Func<IEnumerable<CopyRow>> leftCopies) =>
        (this.path, this.leftCopies, gate) = (path, leftCopies, new Lock());

    /// <summary>
    /// Drafts are copies with no location; the newest change comes first and id breaks ties.
    /// </summary>
    public IReadOnlyList<CopyRow> Drafts() =>
        Query("SELECT id, matter_id, location, name, reference, last_changed_at, open, summary FROM copies WHERE location IS NULL ORDER BY last_changed_at DESC, id", Copy);

    public IReadOnlyList<CopyRow> Copies() =>
        Query("SELECT id, matter_id, location, name, reference, last_changed_at, open, summary FROM copies ORDER BY id", Copy);

    public IReadOnlyList<(string Name, long Last)> Sequences() =>
        Query("SELECT name, last FROM sequences ORDER BY name",
            r => (r.GetString(0), r.GetInt64(1)));

    public CopyRow? Copy(string id) =>
        Query("SELECT id, matter_id, location, name, reference, last_changed_at, open, summary FROM copies WHERE id = $id", Copy, ("$id", id)).SingleOrDefault();

    /// <summary>
    /// Location is compared with MATTER_PATH, so spellings that comparer treats as equal match.
    /// </summary>
    public IReadOnlyList<CopyRow> CopiesAt(string location) =>
        Query("SELECT id, matter_id, location, name, reference, last_changed_at, open, summary FROM copies WHERE location = $location COLLATE MATTER_PATH ORDER BY last_changed_at DESC, id", Copy, ("$location", location));

    /// <summary>Create or update a copy row, keeping its cached summary.</summary>
    public void PutCopy(CopyRow copy) => Exec(
        "INSERT OR REPLACE INTO copies (id, matter_id, location, name, reference, last_changed_at, open, summary) VALUES ($id, $matter, $location, $name, $reference, $at, $open, (SELECT summary FROM copies WHERE id = $id))",
        ("$id", copy.Id), ("$matter", copy.MatterId), ("$location", copy.Location), ("$name", copy.Name),
        ("$reference", copy.Reference), ("$at", Iso(copy.LastChangedAt)), ("$open", copy.Open));

    /// <summary>
    /// LIMIT 1 stops at the first matching row, so any match yields one row and true.
    /// </summary>
    public bool HoldsMatter(string matterId) =>
        Query("SELECT 1 FROM copies WHERE matter_id = $id LIMIT 1", _ => true, ("$id", matterId)).Count > 0;

    /// <summary>
    /// The upsert starts an unknown name at 1 and otherwise adds 1, returning the new value: three
    /// calls on a new name give 1, 2, 3.
    /// </summary>
    public long Next(string sequence) =>
        Query("INSERT INTO sequences (name, last) VALUES ($name, 1) ON CONFLICT (name) DO UPDATE SET last = last + 1 RETURNING last",
            r => r.GetInt64(0), ("$name", sequence)).Single();

    /// <summary>
    /// Re-seed a persisted sequence from the highest number among the given ids; never lowers it.
    /// </summary>
    private void ReseedSequence(string sequence, IEnumerable<string> ids)
    {
        // Only ids of the form name-digits count: for sequence draft, draft-12 gives 12, while
        // matter-3, draft-x, draft--4 or a number too large for long give 0.
        var prefix = sequence + '-';
        long max = ids.Select(id => id.StartsWith(prefix, StringComparison.Ordinal)
            && long.TryParse(id.AsSpan(prefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : 0).DefaultIfEmpty(0).Max();
        // excluded.last is the proposed value and max keeps a higher stored one; an empty id list
        // still creates the row at 0, so Next then returns 1.
        Exec("INSERT INTO sequences (name, last) VALUES ($name, $last) ON CONFLICT (name) DO UPDATE SET last = max(last, excluded.last)",
            ("$name", sequence), ("$last", max));
    }

    public void SetOpen(string id, bool open) => Exec("UPDATE copies SET open = $open WHERE id = $id", ("$id", id), ("$open", open));

    public void RemoveCopy(string id) => Exec("DELETE FROM copies WHERE id = $id", ("$id", id));

    /// <summary>
    /// The most recently opened come first, with path breaking ties.
    /// </summary>
    public IReadOnlyList<RecentRow> Recent() =>
        Query("SELECT path, name, reference, last_opened_at, pinned, summary FROM recent ORDER BY last_opened_at DESC, path", Recent);

    /// <summary>Insert or update a recent row, preserving the existing pin and cached summary.</summary>
    public void PutRecent(RecentRow row)
    {
        // Held across the read and the rewrite so no other thread changes the row between them;
        // the nested Query and Exec enter the same lock again.
        using var scope = gate.EnterScope();
        var existing = Query("SELECT path, name, reference, last_opened_at, pinned, summary FROM recent WHERE path = $path COLLATE MATTER_PATH",
            Recent, ("$path", row.Path)).FirstOrDefault();
        // Deleting under MATTER_PATH and then inserting replaces an equivalent path stored under
        // another spelling with the new spelling; pinned and summary carry over from the old row,
        // or default to false and null.
        Exec("DELETE FROM recent WHERE path = $path COLLATE MATTER_PATH; INSERT INTO recent (path, name, reference, last_opened_at, pinned, summary) VALUES ($path, $name, $reference, $at, $pinned, $summary)",
            ("$path", row.Path), ("$name", row.Name), ("$reference", row.Reference), ("$at", Iso(row.LastOpenedAt)),
            ("$pinned", existing?.Pinned ?? false), ("$summary", existing?.Summary));
    }

    public void RemoveRecent(string path) => Exec("DELETE FROM recent WHERE path = $path COLLATE MATTER_PATH", ("$path", path));

    public void SetPinned(string path, bool pinned) =>
        Exec("UPDATE recent SET pinned = $pinned WHERE path = $path COLLATE MATTER_PATH", ("$path", path), ("$pinned", pinned));

    public void SetRecentSummary(string path, string? summary) =>
        Exec("UPDATE recent SET summary = $summary WHERE path = $path COLLATE MATTER_PATH", ("$path", path), ("$summary", summary));

    public void SetCopySummary(string id, string? summary) =>
        Exec("UPDATE copies SET summary = $summary WHERE id = $id", ("$id", id), ("$summary", summary));

    /// <summary>
    /// The int? cast makes a missing row come back as null rather than 0.
    /// </summary>
    public int? Unembedded(string path) =>
        Query("SELECT count FROM unembedded WHERE path = $path COLLATE MATTER_PATH",
            r => (int?)r.GetInt32(0), ("$path", path)).SingleOrDefault();

    /// <summary>The cached as-is count for a file, or none to clear it (after on-demand embedding).</summary>
    public void SetUnembedded(string path, int? count)
    {
        // A null count only deletes; otherwise any equivalent row is replaced. $count is bound in
        // both cases, as NULL in the first, where the SQL does not use it.
        Exec(count is null ? "DELETE FROM unembedded WHERE path = $path COLLATE MATTER_PATH"
            : "DELETE FROM unembedded WHERE path = $path COLLATE MATTER_PATH; INSERT INTO unembedded (path, count) VALUES ($path, $count)",
            ("$path", path), ("$count", count));
    }

    public void Dispose()
    {
        // Taken so that no command runs while the connection closes; a later call would reopen it
        // through Open.
        using var scope = gate.EnterScope();
        connection?.Dispose();
        connection = null;
    }

    /// <summary>
    /// The column order must match the SELECT lists above; open is stored as an integer, so any
    /// nonzero value reads as true.
    /// </summary>
    private static CopyRow Copy(SqliteDataReader r) => new(r.GetString(0), r.GetString(1), Str(r, 2), Str(r, 3),
        Str(r, 4), Parsed(r.GetString(5)), r.GetInt64(6) != 0, Str(r, 7));

    private static RecentRow Recent(SqliteDataReader r) => new(r.GetString(0), r.GetString(1), r.GetString(2),
        Parsed(r.GetString(3)), r.GetInt64(4) != 0, Str(r, 5));

    /// <summary>The connection, opened and migrated on first use. Caller holds <see cref="gate"/>.</summary>
    private SqliteConnection Open()
    {
        if (connection is not null) return connection;
        // The store's folder may not exist yet on first use.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        try
        {
            connection = Attach();
        }
        catch (SqliteException e) when (e.SqliteErrorCode is 11 or 26)
        {
            // Reached for either caught code; Attach raises 11 itself when quick_check does not
            // return ok.
            log.WarnFormat("The per-user cache is unreadable: moved aside (.bad) and rebuilt from the working copies\n{0}", FailureCause.Of(e));
            // Earlier .bad files are deleted first because File.Move does not overwrite an
            // existing target; deleting an absent file is not an error.
            foreach (var suffix in new[] { "", "-journal", "-wal", "-shm" })
                File.Delete(path + ".bad" + suffix);
            // Each companion file that is present moves with the main file, so the fresh store
            // starts without old journal or WAL data.
            foreach (var suffix in new[] { "", "-journal", "-wal", "-shm" })
                if (File.Exists(path + suffix)) File.Move(path + suffix, path + ".bad" + suffix);
            // connection must be set before PutCopy below, because PutCopy reaches Open again and
            // would otherwise attach once more.
            connection = Attach();
            var copies = leftCopies().ToList();
            foreach (var copy in copies) PutCopy(copy);
            // Reseeding from the replayed ids keeps Next from issuing a number that a surviving
            // copy already carries.
            ReseedSequence("draft", copies.Select(c => c.Id));
            ReseedSequence("matter", copies.Select(c => c.MatterId));
        }
        return connection;
    }

    private SqliteConnection Attach()
    {
        var db = MatterStore.Connect(path);
        // Registered before any statement, since every COLLATE MATTER_PATH query on this
        // connection needs it.
        db.CreateCollation("MATTER_PATH", MatterPath.Comparer.Compare);
        try
        {
            // quick_check returns the single text ok for a sound file; anything else becomes an
            // exception that Open's catch accepts.
            if (Schema.MatterSchema.Scalar(db, "PRAGMA quick_check") as string != "ok")
                throw new SqliteException("quick_check failed", 11);
            Schema.MatterSchema.Exec(db, """
                CREATE TABLE IF NOT EXISTS copies (
                    id TEXT PRIMARY KEY, matter_id TEXT NOT NULL, location TEXT UNIQUE, name TEXT, reference TEXT,
                    last_changed_at TEXT NOT NULL, open INTEGER NOT NULL, summary TEXT
                ) WITHOUT ROWID;
                CREATE TABLE IF NOT EXISTS recent (
                    path TEXT PRIMARY KEY, name TEXT NOT NULL, reference TEXT NOT NULL, last_opened_at TEXT NOT NULL,
                    pinned INTEGER NOT NULL DEFAULT 0, summary TEXT
                ) WITHOUT ROWID;
                CREATE TABLE IF NOT EXISTS sequences (name TEXT PRIMARY KEY, last INTEGER NOT NULL) WITHOUT ROWID;
                CREATE TABLE IF NOT EXISTS unembedded (path TEXT PRIMARY KEY, count INTEGER NOT NULL) WITHOUT ROWID;
                """);
            // CREATE TABLE IF NOT EXISTS leaves an existing table as it is, so columns missing
            // from older stores are added here.
            Ensure(db, "copies", "summary", "TEXT");
            Ensure(db, "recent", "pinned", "INTEGER NOT NULL DEFAULT 0");
            Ensure(db, "recent", "summary", "TEXT");
            return db;
        }
        catch
        {
            // Closing before the rethrow leaves no handle on the file that Open then moves aside.
            db.Dispose();
            throw;
        }
    }

    private static void Ensure(SqliteConnection connection, string table, string column, string type)
    {
        using var probe = connection.CreateCommand();
        probe.CommandText = $"SELECT 1 FROM pragma_table_info('{table}') WHERE name = '{column}'";
        // Nothing quoted crosses this boundary.
        if (probe.ExecuteScalar() is null)
            Schema.MatterSchema.Exec(connection, $"ALTER TABLE {table} ADD COLUMN {column} {type}");
    }

    private List<T> Query<T>(string sql, Func<SqliteDataReader, T> map, params (string Name, object? Value)[] parameters)
    {
        // Rows are read fully while the lock is held, and the reader and command are disposed
        // before it is released.
        using var scope = gate.EnterScope();
        using var command = Command(sql, parameters);
        using var reader = command.ExecuteReader();
        var rows = new List<T>();
        while (reader.Read()) rows.Add(map(reader));
        return rows;
    }

    private void Exec(string sql, params (string Name, object? Value)[] parameters)
    {
        using var scope = gate.EnterScope();
        using var command = Command(sql, parameters);
        command.ExecuteNonQuery();
    }

    private SqliteCommand Command(string sql, (string Name, object? Value)[] parameters)
    {
        // Opening here means the first call of any kind attaches the store or rebuilds it.
        var command = Open().CreateCommand();
        command.CommandText = sql;
        // Null values are bound as DBNull.Value so they reach SQLite as NULL.
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }

    private static string? Str(SqliteDataReader r, int ordinal) => r.IsDBNull(ordinal) ? null : r.GetString(ordinal);

    /// <summary>Round-trip (ISO 8601) format.</summary>
    private static string Iso(DateTimeOffset value) => value.ToString("O", CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads back the round-trip text that Iso writes, keeping its offset.
    /// </summary>
    private static DateTimeOffset Parsed(string value) => DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);
}
