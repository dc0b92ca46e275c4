using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Engine.Matter.Schema;
using log4net;
using Microsoft.Data.Sqlite;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Matter;

/// <summary>One open matter: its SQLite connection, its write transaction, its actor.</summary>
public sealed class MatterSession : IMatterSession, IAsyncDisposable
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(MatterSession));
    private readonly MatterActor actor = new();
    private readonly SqliteConnection database;
    private readonly SqliteMatterData data;
    private readonly Func<MatterSession, ValueTask> closed;
    private SqliteTransaction? transaction;
    private long recordRevision;
    private bool disposed;

    private readonly string matterId;
    private readonly long followedThrough;
    private readonly string? writtenBy;
    private readonly string copyId;
    private readonly bool readOnly;
    private readonly string workingCopy;

    internal MatterSession(
        SqliteConnection connection, string copyId, string workingCopy, bool readOnly, Func<MatterSession, ValueTask> closed)
    {
        this.database = connection;
        this.closed = closed;
        // A delegate is passed so each write reads the revision in force at that moment, not the
        // value at construction.
        data = new SqliteMatterData(connection, () => CurrentRevision);
        this.workingCopy = workingCopy;
        this.readOnly = readOnly;
        this.copyId = copyId;
        try
        {
            matterId = data.Meta("matterId") ?? throw new InvalidOperationException("matter has no id");
            // A missing or unparsable counter reads as 0, so a file with neither counter opens at
            // revision 0 and is not dirty.
            Revision = RecordedCounter("revision");
            SavedRevision = RecordedCounter("savedRevision");
            Location = data.Meta("location");
            followedThrough = RecordedCounter("followedThrough");
            writtenBy = data.Meta("writtenBy");
        }
        catch
        {
            // No session object exists to dispose data when the constructor throws, so it is
            // released here.
            data.Dispose();
            throw;
        }
    }

    public string MatterId => matterId;

    public long FollowedThrough => followedThrough;

    public string? WrittenBy => writtenBy;

    public long Revision { get; private set; }

    public long SavedRevision { get; private set; }

    public bool Dirty => Revision != SavedRevision;

    public bool Closed => disposed;

    /// <summary>Where the file lives on disk; <see langword="null"/> while unsaved (the working file is
    /// <see cref="WorkingCopy" />).</summary>
    public string? Location { get; private set; }

    /// <summary>The matter's copy id while it has no saved location; otherwise <see langword="null"/>.</summary>
    public string? DraftId => Location is null ? CopyId : null;

    internal string CopyId => copyId;

    public bool ReadOnly => readOnly;

    public string WorkingCopy => workingCopy;

    public ISnapshotStore Snapshot => Lock(data);

    public IOpLog Log => Lock(data);

    /// <summary>Name and reference from the metadata snapshot; <c>""</c>/<c>""</c> while it's empty.</summary>
    internal (string Name, string Reference) Title()
    {
        var row = Lock(data).Get(SnapshotEntities.Matter, MatterId, "");
        if (row is null) return ("", "");
        var node = System.Text.Json.Nodes.JsonNode.Parse(row.Json);
        return ((string?)node?["name"] ?? "", (string?)node?["reference"] ?? "");
    }

    /// <summary>Raised on the actor after every commit. A newly added handler first runs on the next
    /// commit — the event is never replayed.</summary>
    internal event Action<MatterSession>? Committed;

    public Task<T> RunAsync<T>(Func<CancellationToken, T> work, CancellationToken ct) => actor.RunAsync(work, ct);

    /// <summary>One write transaction, committed at <see cref="Revision"/> + 1 the instant the body
    /// returns. Must be <see cref="RunAsync"/>'s side of things, on the actor.</summary>
    public T Transact<T>(Func<T> body) => Transact(body, Revision + 1);

    /// <summary>One write transaction at a caller-named revision; the name must move the counter
    /// forward.</summary>
    internal T Transact<T>(Func<T> body, long revision)
    {
        // The revision must be strictly greater than the current one: at Revision 7, 8 or 12 is
        // accepted and 7 throws.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(revision, Revision);
        return Run(body, revision);
    }

    /// <summary>One write transaction at the current revision, committed with it unchanged.</summary>
    internal T TransactUnrevised<T>(Func<T> body) => Run(body, Revision);

    private T Run<T>(Func<T> body, long revision)
    {
        Lock(this);
        if (ReadOnly) throw new BindQueryException("readOnlyMatter", null);
        if (transaction is not null) throw new InvalidOperationException("transactions do not nest");
        // The transaction is assigned before the body runs because CurrentRevision throws while it
        // is null, so every write the body makes through data sees the open transaction.
        var tx = transaction = database.BeginTransaction();
        // Writes made inside the body are stamped with this value, not with Revision, which still
        // holds the previous count until the commit succeeds.
        recordRevision = revision;
        T result;
        try
        {
            result = body();
            // The counter is written inside the same transaction as the body's changes, so the
            // file's revision and its data commit or roll back together.
            data.WriteMeta("revision", Invariant(revision));
            tx.Commit();
        }
        finally
        {
            // This runs on failure too, so a throwing body or commit leaves no open transaction
            // and the next Run can begin.
            tx.Dispose();
            transaction = null;
        }
        // This is reached only after a successful commit; a failed body leaves Revision and
        // Commits unchanged.
        Revision = revision;
        // Unrevised commits count here as well, so Commits can grow while Revision stays put.
        Commits++;
        // The commit is durable: a handler's fault is logged and the commit stands.
        try { Committed?.Invoke(this); }
        catch (Exception fault) { Logger.Error($"after commit {Revision} of {MatterId}\n{FailureCause.Of(fault)}"); }
        return result;
    }

    public async ValueTask DisposeAsync()
    {
        if (disposed) return;
        // The flag is set before the first await, so a second call returns at once instead of
        // disposing twice.
        disposed = true;
        // The actor is stopped first so that no queued work touches data or the connection while
        // they close; the closed callback runs last.
        await actor.DisposeAsync().ConfigureAwait(false);
        data.Dispose();
        await database.DisposeAsync().ConfigureAwait(false);
        await closed(this).ConfigureAwait(false);
    }

    internal long Commits { get; private set; }

    /// <summary>Every working-file metadata row.</summary>
    internal IReadOnlyList<(string Key, string Value)> Meta() => Lock(data).MetaRows();

    /// <summary>A metadata row's current value, or <see langword="null"/> where no row has it.</summary>
    internal string? Unrevised(string key) => Lock(data).Meta(key);

    /// <summary>Writes a metadata row outside any revision. No-op on a read session: the file is never
    /// written.</summary>
    internal void WriteUnrevised(string key, string value)
    {
        Lock(this);
        if (!ReadOnly) data.WriteMeta(key, value);
    }

    /// <summary>Records where and at what revision the file is now.</summary>
    internal void MarkSaved(string location)
    {
        Lock(this);
        data.WriteMeta("location", location);
        // SavedRevision is set equal to Revision, so Dirty reads false until the next revised
        // commit.
        data.WriteMeta("savedRevision", Invariant(Revision));
        Location = location;
        SavedRevision = Revision;
    }

    /// <summary>The recorded stamp (<c>size:ticks</c>) of the file this matter was read from.
    /// <see langword="null"/> where the file has no record of its origin.</summary>
    internal string? FileStamp => Lock(data).Meta("fileStamp");

    /// <summary>Records the file's new on-disk stamp.</summary>
    internal void Stamp(string stamp)
    {
        Lock(this);
        data.WriteMeta("fileStamp", stamp);
    }

    /// <summary><c>size:ticks</c> of a file — the staleness check's whole-file surface.</summary>
    internal static string StampOf(string path)
    {
        var info = new FileInfo(path);
        // The ticks use the invariant culture, so a 1024-byte file stamps as "1024:" followed by
        // the ticks with no separators.
        return $"{info.Length}:{info.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture)}";
    }

    /// <summary>Copies this (live) file to <paramref name="path"/> with VACUUM INTO, first recording
    /// <paramref name="writtenBy"/> in the metadata, naming what wrote the file.</summary>
    internal void VacuumInto(string path, string writtenBy)
    {
        // This goes through WriteUnrevised, which also applies the actor gate. On a read-only
        // session the row is not written, so the copy keeps the previous writtenBy.
        WriteUnrevised("writtenBy", writtenBy);
        using var vacuum = database.CreateCommand();
        vacuum.CommandText = "VACUUM INTO $path";
        vacuum.Parameters.AddWithValue("$path", path);
        vacuum.ExecuteNonQuery();
    }

    /// <summary>Writes content (by sha256) into the matter in a transaction of its own; no write
    /// transaction may be open.</summary>
    internal void Embed(IEnumerable<(string Sha256, byte[] Bytes)> contents)
    {
        Lock(this);
        // This method begins its own transaction, so it refuses to start inside one opened by Run.
        if (transaction is not null) throw new InvalidOperationException("transactions do not nest");
        using var tx = database.BeginTransaction();
        foreach (var (sha256, bytes) in contents)
            MatterSchema.InsertContent(database, tx, sha256, bytes);
        tx.Commit();
    }

    /// <summary>Copies this matter's embedded content rows into the saved file (attach, insert-or-ignore,
    /// detach). Actor side, between commits.</summary>
    internal void EmbedInto(string path)
    {
        Lock(this);
        using (var attach = database.CreateCommand())
        {
            attach.CommandText = "ATTACH DATABASE $path AS saved";
            attach.Parameters.AddWithValue("$path", path);
            attach.ExecuteNonQuery();
        }
        try
        {
            // Hashes already in the saved file are skipped, so repeating the copy adds nothing
            // twice.
            MatterSchema.Exec(database, "INSERT OR IGNORE INTO saved.content (sha256, bytes) SELECT sha256, bytes FROM main.content");
        }
        finally
        {
            // Detaching in finally frees the "saved" alias for the next call, even when the insert
            // fails.
            MatterSchema.Exec(database, "DETACH DATABASE saved");
        }
    }

    /// <summary>Embedded-content row hashes. Actor side, between commits.</summary>
    internal IReadOnlyList<string> EmbeddedHashes()
    {
        Lock(this);
        using var statement = database.CreateCommand();
        statement.CommandText = "SELECT sha256 FROM content";
        using var rows = statement.ExecuteReader();
        var hashes = new List<string>();
        while (rows.Read()) hashes.Add(rows.GetString(0));
        return hashes;
    }

    internal byte[]? Embedded(string sha256)
    {
        Lock(this);
        using var statement = database.CreateCommand();
        statement.CommandText = "SELECT bytes FROM content WHERE sha256 = $sha";
        statement.Parameters.AddWithValue("$sha", sha256);
        // This returns null both when no row has the hash and when the column does not hold a byte
        // array.
        return statement.ExecuteScalar() as byte[];
    }

    /// <summary>The transaction's revision, in force while <see cref="Transact{T}(Func{T},long)"/>'s body
    /// and the <see cref="ISnapshotStore"/> mutations it makes run — stamped onto ops, messages, results.</summary>
    private long CurrentRevision =>
        transaction is null
            ? throw new InvalidOperationException("writes need MatterSession.Transact")
            : recordRevision;

    /// <summary>The access gate: the matter's data is touched only from within the actor's work.</summary>
    private T Lock<T>(T value)
    {
        if (!actor.IsCurrent) throw new InvalidOperationException("matter data is touched only through RunAsync");
        return value;
    }

    private long RecordedCounter(string key) =>
        long.TryParse(data.Meta(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var counter) ? counter : 0;

    internal static string Invariant(long value) => value.ToString(CultureInfo.InvariantCulture);
}
