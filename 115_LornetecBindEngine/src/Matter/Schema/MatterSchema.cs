using System.Collections.Frozen;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Lornetec.Bind.Engine.Matter.Schema;

/// <summary>
/// The matter schema, as data: <see cref="Create"/> issues the statements the format opens with, and
/// <see cref="Matches"/> compares a container against what those statements produce.
/// </summary>
internal static partial class MatterSchema
{
    /// <summary>
    /// The container's layout, as the database says of itself (<c>user_version</c>). It is what
    /// <see cref="Migrate"/> upgrades an older container to.
    /// </summary>
    public const int Version = 2;

    /// <summary>
    /// The oldest build that can <i>read</i> a container this build writes, recorded in <c>meta</c>.
    /// </summary>
    public const int MinReaderVersion = 1;

    private const string MinReaderMeta = "minReaderVersion";

    /// <summary>One step per version, from the version at its index plus one to the next.</summary>
    private static readonly Action<SqliteConnection>[] Upgrades =
    [
        c => c.Exec("INSERT INTO meta (key, value) SELECT 'followedThrough', COALESCE(MAX(seq), 0) FROM ops"),
    ];

    /// <summary>
    /// Matches compares the stored SQL text too, so the spacing and \r\n here are part of the
    /// format. Any change to these strings must also be made to existing containers, and any new
    /// object needs an upgrade step that creates it with identical text.
    /// </summary>
    private static readonly string[] Statements =
    [
        "CREATE TABLE meta (key TEXT PRIMARY KEY, value TEXT NOT NULL) WITHOUT ROWID",
        "CREATE TABLE tx (id INTEGER PRIMARY KEY, revision INTEGER NOT NULL, kind TEXT, at TEXT NOT NULL)",
        "CREATE TABLE ops (\r\n" +
        "    id TEXT PRIMARY KEY, seq INTEGER NOT NULL UNIQUE, scope TEXT NOT NULL, scope_key TEXT NOT NULL,\r\n" +
        "    document_id TEXT, source_version INTEGER, page INTEGER, bundle_id TEXT,\r\n" +
        "    kind TEXT NOT NULL, payload TEXT NOT NULL, summary TEXT NOT NULL, origin TEXT NOT NULL,\r\n" +
        "    group_id TEXT, reach TEXT, batch_id TEXT, mark_id TEXT, note TEXT, baked INTEGER NOT NULL DEFAULT 0,\r\n" +
        "    state TEXT NOT NULL, made TEXT\r\n" +
        ") WITHOUT ROWID",
        "CREATE INDEX ops_scope ON ops (scope, scope_key, seq)",
        "CREATE INDEX ops_group ON ops (group_id) WHERE group_id IS NOT NULL",
        "CREATE INDEX ops_batch ON ops (batch_id) WHERE batch_id IS NOT NULL",
        "CREATE INDEX ops_mark ON ops (mark_id) WHERE mark_id IS NOT NULL",
        "CREATE INDEX ops_state ON ops (state)",
        "CREATE TABLE records (\r\n" +
        "    op_id TEXT NOT NULL, idx INTEGER NOT NULL, tx_id INTEGER NOT NULL, tx_kind TEXT,\r\n" +
        "    transition TEXT NOT NULL, actor TEXT NOT NULL, at TEXT NOT NULL, json TEXT,\r\n" +
        "    PRIMARY KEY (op_id, idx)\r\n" +
        ") WITHOUT ROWID",
        "CREATE INDEX records_tx ON records (tx_id)",
        "CREATE TABLE matter_records (id TEXT PRIMARY KEY, idx INTEGER NOT NULL, json TEXT NOT NULL) WITHOUT ROWID",
        .. SnapshotEntities.All.SelectMany(e => new[]
        {
            $"CREATE TABLE {e.Table} (owner TEXT NOT NULL DEFAULT '', id TEXT NOT NULL, parent TEXT, idx INTEGER NOT NULL, revision INTEGER NOT NULL, json TEXT NOT NULL, PRIMARY KEY (owner, id)) WITHOUT ROWID",
            $"CREATE INDEX {e.Table}_revision ON {e.Table} (revision)",
            $"CREATE TABLE {e.BaseTable} (owner TEXT NOT NULL DEFAULT '', id TEXT NOT NULL, parent TEXT, idx INTEGER NOT NULL, revision INTEGER NOT NULL, json TEXT NOT NULL, PRIMARY KEY (owner, id)) WITHOUT ROWID",
        }),
        "CREATE TABLE removed (entity TEXT NOT NULL, owner TEXT NOT NULL, id TEXT NOT NULL, revision INTEGER NOT NULL, PRIMARY KEY (entity, owner, id)) WITHOUT ROWID",
        "CREATE INDEX removed_since ON removed (entity, revision)",
        "CREATE TABLE content (sha256 TEXT PRIMARY KEY, bytes BLOB NOT NULL) WITHOUT ROWID",
    ];

    public static void Create(SqliteConnection connection)
    {
        // One transaction, so a failure leaves no partial layout and no version stamp.
        using var transaction = connection.BeginTransaction();
        foreach (var sql in Statements)
            connection.Exec(sql);
        connection.Exec($"INSERT INTO meta (key, value) VALUES ('{MinReaderMeta}', '{MinReaderVersion}')");
        // The version is written last, after everything it describes exists.
        connection.Exec($"PRAGMA user_version = {Version}");
        transaction.Commit();
    }

    /// <summary>
    /// What the container claims of itself.
    /// </summary>
    public static int UserVersion(SqliteConnection connection) =>
        Convert.ToInt32(connection.Scalar("PRAGMA user_version"), CultureInfo.InvariantCulture);

    /// <summary>Walks a container from whatever it is to <see cref="Version"/>, each step its own transaction.</summary>
    public static void Migrate(SqliteConnection connection)
    {
        // A container already at or above Version is left untouched.
        for (var from = UserVersion(connection); from < Version; from++)
        {
            using var transaction = connection.BeginTransaction();
            // Index 0 upgrades version 1 to 2, so Upgrades needs exactly Version - 1 steps and the
            // container must start at 1 or higher. For example, a version 1 container runs
            // Upgrades[0] and ends at 2.
            Upgrades[from - 1](connection);
            // The version bump commits with its step, so a failed step leaves the previous version
            // and a rerun resumes from there.
            connection.Exec($"PRAGMA user_version = {from + 1}");
            transaction.Commit();
        }
    }

    /// <summary>
    /// Whether the container's tables are the ones <see cref="Create"/> writes, as <i>SQLite</i> carries them.
    /// </summary>
    /// <remarks>
    /// Without <paramref name="newer"/> the test is <i>equality</i>. With it the test is <i>subset</i>: the
    /// container may carry more, so long as each extra object is a table or index that is not virtual.
    /// </remarks>
    public static bool Matches(SqliteConnection connection, bool newer)
    {
        // Both sides are sets of type, name and SQL, so an object counts as present only if its
        // text matches exactly.
        var actual = Objects(connection).ToHashSet();

        return newer
            ? Expected.Value.IsSubsetOf(actual) && actual.Except(Expected.Value).All(WrittenByAnEarlierBuild)
            : actual.SetEquals(Expected.Value);
    }

    /// <summary>Every object in the container's schema, as the file itself says.</summary>
    private static IEnumerable<SchemaObject> Objects(SqliteConnection connection)
    {
        using var command = connection.CreateCommand();
        // Automatic indexes, such as the one behind the UNIQUE on ops.seq, are listed with NULL
        // sql.
        command.CommandText = """SELECT type, name, sql FROM sqlite_schema""";
        using var reader = command.ExecuteReader();
        // Read fully here so the reader and command are disposed before the caller enumerates.
        var built = new List<SchemaObject>();
        while (reader.Read())
            built.Add(new SchemaObject(reader.GetString(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2)));
        return built;
    }

    /// <summary>The objects <see cref="Create"/> writes, read back from an in-memory database.</summary>
    private static readonly Lazy<IReadOnlySet<SchemaObject>> Expected =
        new(() =>
        {
            // Built once per process from the same Create, so the expected schema always follows
            // Statements.
            using var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            Create(connection);
            return Objects(connection).ToHashSet();
        });

    /// <summary>
    /// A NULL Sql, as on an automatic index, passes. Triggers, views and virtual tables fail the
    /// subset test.
    /// </summary>
    private static bool WrittenByAnEarlierBuild(SchemaObject o) =>
        o.Type is "table" or "index"
        && o.Sql?.StartsWith("CREATE VIRTUAL", StringComparison.OrdinalIgnoreCase) is not true;

    /// <summary>
    /// Whether <paramref name="id"/> is a document identity: 1 to 64 letters, digits, underscores or hyphens.
    /// </summary>
    public static bool IsMatterId(string id) => id is not null && MatterIdRules().IsMatch(id);

    /// <summary>
    /// An empty string or one longer than 64 characters fails.
    /// </summary>
    [GeneratedRegex("^[A-Za-z0-9_-]{1,64}$")]
    private static partial Regex MatterIdRules();

    internal static void Exec(this SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    internal static object? Scalar(this SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        return command.ExecuteScalar();
    }

    /// <summary>Stores one content-addressed blob; a blob already stored is left as it is.</summary>
    internal static void InsertContent(this SqliteConnection connection, SqliteTransaction tx, string sha256, byte[] bytes)
    {
        using var command = connection.CreateCommand();
        // Ties the insert to the caller's transaction, so it commits or rolls back with the
        // caller's other writes.
        command.Transaction = tx;
        // A hash already present keeps its stored bytes; the new bytes are discarded.
        command.CommandText = """INSERT OR IGNORE INTO content (sha256, bytes) VALUES ($sha, $bytes)""";
        command.Parameters.AddWithValue("$sha", sha256);
        command.Parameters.AddWithValue("$bytes", bytes);
        command.ExecuteNonQuery();
    }

    private sealed record SchemaObject(string Type, string Name, string? Sql);
}
