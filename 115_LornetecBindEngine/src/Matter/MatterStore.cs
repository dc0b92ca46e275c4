/*
 * Keeps each matter a session works on in a SQLite working copy under the root's work folder,
 * beside a cache database of copy rows, recent files and ID sequences whose copy rows can be
 * rebuilt by scanning those copies. Sessions opened here are held in a concurrent map by copy ID:
 * OpenSession adds them and hooks OnCommitted, and the close callback removes them, deleting a
 * working copy once everything in it is saved. Saving runs inside the session: rule-pack templates
 * are embedded, the matter is vacuumed into a temporary beside the target, flushed, moved over it
 * and stamped, so that a later guarded save can refuse a file changed on disk. Reading an outside
 * file copies it into the work folder, checks and migrates the copy, restores embedded content to
 * the content store, dumps it and deletes the copy. Untitled drafts never edited are deleted on
 * close or when the start screen lists drafts.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Time;
using Lornetec.Bind.Engine.Matter.Schema;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Utilities.NetCore;
using Lornetec.Bind.Text;
using log4net;
using Microsoft.Data.Sqlite;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Matter;

/// <summary>The product's matter files: working copies, saves, and the start screen's lists</summary>
public sealed class MatterStore : IDisposable
{
    /// <summary>
    /// Name of the content folder under the root; ContentRoot joins the two.
    /// </summary>
    public const string ContentFolder = "store";

    readonly IClock _clock;
    /// <summary>
    /// Holds copy rows, recent rows and ID sequences in cache.db; it is given ScanWorkingCopies,
    /// the scan that rebuilds copy rows from the working copies on disk.
    /// </summary>
    readonly UserCache _cache;
    /// <summary>
    /// Folders a matter file must lie under to be read or saved; null allows any path, while an
    /// empty list allows none, as InRoots shows.
    /// </summary>
    readonly IReadOnlyList<string>? _matterRoots;
    /// <summary>
    /// Folders Transient checks against; empty when the caller gives none, so then no path is
    /// transient.
    /// </summary>
    readonly IReadOnlyList<string> _transientRoots;
    /// <summary>
    /// Build label passed to VacuumInto on every full save.
    /// </summary>
    readonly string _writtenBy;
    /// <summary>
    /// Live sessions keyed by copy ID; OpenDraft, Drafts, IsUntouched and DeleteUntouched all treat
    /// a key here as an open session on that copy.
    /// </summary>
    readonly ConcurrentDictionary<string,MatterSession> _sessions = new();
    readonly string _root;

    /// <summary>A draft unchanged for longer than this is flagged stale on the start screen</summary>
    static readonly TimeSpan StaleAfter = TimeSpan.FromDays(14);
    static readonly ILog Log = LogManager.GetLogger(typeof(MatterStore));

    /// <summary>The highest file user version this build reads</summary>
    const int ReaderVersion = 2;

    public MatterStore(
        string root,
        IClock clock,
        IReadOnlyList<string>? matterRoots = null,
        IReadOnlyList<string>? transientRoots = null,
        string writtenBy = "0.0.0")
    {
        _root = root;
        _writtenBy = writtenBy;
        _clock = clock;
        _matterRoots = matterRoots;
        _transientRoots = transientRoots ?? Array.Empty<string>();
        // ScanWorkingCopies reads WorkRoot, which derives from _root, so _root is set before the
        // cache receives the scan.
        _cache = new UserCache(Path.Combine(root, "cache.db"), ScanWorkingCopies);
    }

    /// <summary>
    /// The per-user local application data folder, then Lornetec and Bind, joined with the
    /// platform's separator.
    /// </summary>
    public static string DefaultRoot
    => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lornetec", "Bind");

    public string Root => _root;
    public IClock Clock => _clock;
    public string ContentRoot => Path.Combine(Root, ContentFolder);
    /// <summary>
    /// Working copies, their WAL sidecars and the temporary copies made by ReadAsync all live here,
    /// each with a .bind~ suffix.
    /// </summary>
    string WorkRoot => Path.Combine(Root, "work");

    /// <summary>Open a new, untitled draft seeded with an existing matter's contents</summary>
    public async Task<MatterSession> CreateAsync(Lornetec.Bind.Types.Matter initial)
    {
        // Only a matter with no operations is accepted; its rows become the new draft's starting
        // state.
        if(initial.Operations.Count > 0) throw new ArgumentException("a new matter has no operations", nameof(initial));
        // Gives a fresh draft ID, an empty working copy carrying the seed's matter ID, an open
        // cache row and a registered session.
        var session = CreateEmpty(initial.Id);
        // If seeding fails the session is disposed before the exception is rethrown, so no
        // half-seeded session is returned.
        try
        {
            await session.RunAsync(_ => session.Transact(() =>
            {
                var snapshot = session.Snapshot;
                // DumpLoad.Split breaks the matter into snapshot rows and hands each one to this
                // writer.
                DumpLoad.Split(initial, new SnapshotRowWriter((entity, id, parent, index, json, owner) =>
                {
                    snapshot.Put(entity, id, parent, index, json, owner);
                    // Each row is written with identical values to both the current and the base
                    // table, so the two start out equal.
                    snapshot.PutBase(entity, id, parent, index, json, owner);
                }));
                return 0;
            }), CancellationToken.None).ConfigureAwait(false);
        }
        catch { await session.DisposeAsync().ConfigureAwait(false); throw; }
        return session;
    }

    /// <summary>A matter ID not already used by another open draft or working copy</summary>
    public string NewMatterId()
    {
        string id;
        // Numbers are drawn from the cache's matter sequence until one gives an ID the cache does
        // not already hold.
        do id = $"matter-{_cache.Next("matter")}";
        while (_cache.HoldsMatter(id));
        return id;
    }

    internal MatterSession CreateEmpty(string matterId)
    {
        // An ID MatterSchema rejects is refused before anything is written to disk.
        if(!MatterSchema.IsMatterId(matterId)) throw new BindQueryException("unreadableFile", null);
        var draftId = NewDraftId();
        // Connect creates a missing file but not its folder, so the folder is made first.
        Directory.CreateDirectory(WorkRoot);
        // This connection is closed before OpenSession opens its own on the same file.
        using(var connection = Connect(WorkingCopyOf(draftId)))
        {
            // Creates the schema, then records the matter ID in meta, which ScanWorkingCopies
            // reads back later.
            MatterSchema.Create(connection);
            using var command = connection.CreateCommand();
            command.CommandText = "INSERT INTO meta (key, value) VALUES ('matterId', $id)";
            command.Parameters.AddWithValue("$id", matterId);
            command.ExecuteNonQuery();
        }
        // The copy row is cached untitled (no location, name or reference) and marked open before
        // the session exists.
        _cache.PutCopy(new CopyRow(draftId, matterId, null, null, null,
            LastChangedAt: _clock.UtcNow, Open: true, Summary: null));
        return OpenSession(draftId, rebuild: false);
    }

    /// <summary>The given path, resolved, once it is openable and within a store root</summary>
    public string Readable(string path)
    {
        // Resolved first so the root and existence checks see the same full path; a path outside
        // the roots fails with outsideStoreRoot even if it does not exist.
        path = MatterPath.Full(path);
        RequireInRoots(path);
        if(!File.Exists(path)) throw new BindQueryException("notFound", null);
        // Opening and closing the file proves it can be read; an IO or access failure becomes
        // unreadableFile.
        try { using var probe = File.OpenRead(path); }
        catch(Exception e) when(e is IOException or UnauthorizedAccessException) { throw new BindQueryException("unreadableFile", null); }
        return path;
    }

    /// <summary>Everything in a matter file, read from a private copy; a file that is not SQLite is read as text</summary>
    /// <remarks>The copy is deleted afterwards, so that the file itself is never written to</remarks>
    public async Task<MatterDump> ReadAsync(string path)
    {
        path = Readable(path);
        // A file shorter than the 16-byte SQLite header, or with another header, falls through to
        // the text reader below.
        if(IsSqliteFile(path))
        {
            Directory.CreateDirectory(WorkRoot);
            // A unique incoming- name; ScanWorkingCopies enumerates only draft-*.bind~, so this
            // copy is never taken for a draft.
            var copy = Path.Combine(WorkRoot, $"incoming-{Guid.NewGuid():N}.bind~");
            try
            {
                FileFacts facts;
                try
                {
                    File.Copy(path, copy);
                    // ReadFacts may migrate an older schema, which writes to the file; doing it on
                    // the copy leaves the given file unchanged.
                    facts = ReadFacts(copy);
                }
                catch(Exception x) when(x is IOException or UnauthorizedAccessException)
                {
                    throw new BindQueryException("unreadableFile", null);
                }
                // A standalone session over the copy: it is not added to _sessions or the cache,
                // and its close callback does nothing, so disposing it leaves no trace in the
                // store.
                var dump = new MatterSession(Connect(copy), Path.GetFileName(copy), copy, facts.ReadOnly, _ => ValueTask.CompletedTask);
                await using(dump.ConfigureAwait(false))
                    return await dump.RunAsync(_ =>
                    {
                        // A copy whose matter table is empty is rebuilt before anything reads it,
                        // as FileFacts.Rebuild requires.
                        if(facts.Rebuild) OperationEngine.Rebuild(dump);
                        // Embedded documents and templates are put back into the content store
                        // before the dump is taken.
                        RestoreContent(dump);
                        // A parse failure of the dump is reported as incompatibleFormat, naming
                        // the build that wrote the file when meta records it.
                        try { return FakeJsonImporter.Parse(DumpLoad.Dump(dump)); }
                        catch(BindQueryException x) { throw Incompatible(x, facts.WrittenBy); }
                    }, CancellationToken.None).ConfigureAwait(false);
            }
            finally { DeleteWithJournal(copy); }
        }
        try
        {
            // Anything that is not SQLite goes to the text importer; its own parse errors pass
            // through unchanged.
            return FakeJsonImporter.Parse(await File.ReadAllTextAsync(path).ConfigureAwait(false));
        }
        catch(Exception x) when(x is IOException or UnauthorizedAccessException)
        {
            throw new BindQueryException("unreadableFile", null);
        }
    }

    /// <summary>Open a text-saved matter as a session standing for its file</summary>
    async Task<MatterSession> OpenFakeSavedAsync(string path)
    {
        string text;
        try { text = await File.ReadAllTextAsync(path).ConfigureAwait(false); }
        catch(Exception x) when(x is IOException or UnauthorizedAccessException)
        {
            throw new BindQueryException("unreadableFile", null);
        }
        if(!FakeJsonImporter.IsFakeSaved(text)) throw new BindQueryException("unreadableFile", null);
        var session = await FakeJsonImporter.BootAsync(this, text).ConfigureAwait(false);
        await StandForAsync(session, path).ConfigureAwait(false);
        await RememberRecentAsync(session, path).ConfigureAwait(false);
        return session;
    }

    /// <summary>Make the session the one that stands for the file at <paramref name="path"/></summary>
    internal async Task StandForAsync(MatterSession session, string path)
    {
        // Any other copy row remembering this path is detached, its working copy untitled, so only
        // this session stands for the file.
        var found = CopyAt(path);
        if(found is not null) Detach(found);
        var (name, reference) = await session.RunAsync(_ =>
        {
            session.MarkSaved(path);
            // The stamp is taken only when the file exists, so a later guarded save compares
            // against this version of it.
            if(File.Exists(path)) session.Stamp(MatterSession.StampOf(path));
            return session.Title();
        }, CancellationToken.None).ConfigureAwait(false);
        // The cache row is rewritten with the path, title and open flag for this session's copy.
        _cache.PutCopy(new CopyRow(session.CopyId, session.MatterId, path, name, reference,
            LastChangedAt: _clock.UtcNow, Open: true, Summary: null));
    }

    /// <summary>Whether the file begins with the SQLite header</summary>
    static bool IsSqliteFile(string path)
    {
        Span<byte> header = stackalloc byte[16];
        try
        {
            using var open = File.OpenRead(path);
            // True only when all 16 bytes were read and equal the SQLite 3 header, trailing NUL
            // included.
            return open.ReadAtLeast(header, header.Length, throwOnEndOfStream: false) == header.Length
                && header.SequenceEqual("SQLite format 3\0"u8);
        }
        catch(Exception x) when(x is IOException or UnauthorizedAccessException)
        { throw new BindQueryException("unreadableFile", null); }
    }

    /// <summary>Refuses when a dirty session's file changed on disk since it was last opened or saved here</summary>
    public static Task RefuseCloseIfChangedAsync(MatterSession? session)
    => session?.Location is { } location && session.Dirty && !session.ReadOnly
        ? session.RunAsync(_ => { RefuseIfChangedOnDisk(session, location); return 0; }, CancellationToken.None)
        : Task.CompletedTask;

    static void RefuseIfChangedOnDisk(MatterSession session, string path)
    {
        var stamp = session.FileStamp;
        // No stamp means nothing to compare, and a missing file is not refused either, so a save
        // recreates it; only a stamp differing from the file's current one refuses.
        if(stamp is null || !File.Exists(path) || MatterSession.StampOf(path) == stamp) return;
        Log.Warn($"Not saved over {session.CopyId}'s file: it changed on disk since revision {session.SavedRevision} was opened or saved here");
        throw new BindQueryException("changedOnDisk", null);
    }

    public async Task DeleteAsync(MatterSession session)
    {
        if(session.ReadOnly) throw new BindQueryException("readOnlyMatter", null);
        // The location is read before the session is disposed.
        var location = session.Location;

        await session.DisposeAsync().ConfigureAwait(false);
        // Deletes the working copy with its -wal and -shm files; an IO failure here propagates
        // before RemoveCopy, leaving the cache row in place.
        DeleteWithJournal(session.WorkingCopy);
        _cache.RemoveCopy(session.CopyId);

        if(location is not null)
        {
            // The saved file itself is deleted too, best effort, and dropped from the recent list.
            TryDelete(location);
            _cache.RemoveRecent(location);
        }
    }

    /// <summary>Reopen an untitled draft; <c>alreadyOpen</c> if a session on it is open</summary>
    public MatterSession OpenDraft(string draftId)
    {
        var found = _cache.Copy(draftId);
        // Only an untitled draft whose working copy still exists can be reopened; a saved copy or
        // a missing file is notFound.
        if(found is null || found.Location is not null || !File.Exists(WorkingCopyOf(draftId))) throw new BindQueryException("notFound", null);
        if(_sessions.ContainsKey(draftId)) throw new BindQueryException("alreadyOpen", null);
        // Clears any location, saved revision or file stamp left in the working copy's meta, so it
        // opens untitled.
        Untitle(WorkingCopyOf(draftId));
        _cache.SetOpen(draftId, true);
        return OpenSession(draftId, rebuild: false);
    }

    /// <summary>The drafts the start screen lists; untouched ones are deleted instead</summary>
    public IReadOnlyList<MatterDraftDto> Drafts()
    {
        // Taken once, so every draft is judged against the same instant; e.g. a draft changed 15
        // days before is stale, one changed exactly 14 days before is not.
        var now = _clock.UtcNow;
        // Recovered marks a draft the cache says is open while this store holds no session for it.
        return _cache.Drafts()
            .Where(d =>
            {
                // The filter deletes untouched drafts as it goes; ToList runs it, so the deletions
                // happen within this call.
                if(!IsUntouched(d)) return true;
                // Nothing worth keeping: no edit was made and nothing was saved
                DeleteUntouched(d);
                return false;
            }).Select(d => new MatterDraftDto
            {
                DraftId = d.Id, Name = d.Name, Reference = d.Reference,
                LastChangedAt = MatterJson.IsoNow(d.LastChangedAt),
                Stale = now - d.LastChangedAt > StaleAfter,
                Recovered = d.Open && !_sessions.ContainsKey(d.Id),
                LastClosed = ReadSummary(d.Summary),
            }).ToList();
    }

    /// <summary>The recent files the start screen lists</summary>
    public IReadOnlyList<RecentMatterDto> Recent()
    => _cache.Recent()
        .Select(r => new RecentMatterDto
        {
            Name = r.Name, Reference = r.Reference,
            Location = new MatterLocationLocalDto { Path = r.Path },
            LastOpenedAt = MatterJson.IsoNow(r.LastOpenedAt), Pinned = r.Pinned,
            LastClosed = ReadSummary(r.Summary),
        }).ToList();

    /// <summary>The cache's rows</summary>
    internal (IReadOnlyList<CopyRow> Copies, IReadOnlyList<RecentRow> Recent, IReadOnlyList<(string Scope, long Next)> Sequences) CacheRows()
    => (_cache.Copies(), _cache.Recent(), _cache.Sequences());

    public void MarkOpen(string copyId)
    => _cache.SetOpen(copyId, true);

    public void Pin(string path, bool pinned)
    => _cache.SetPinned(path, pinned);

    public void RemoveRecent(string path)
    => _cache.RemoveRecent(path);

    /// <summary>Store the summary shown for the matter's last close on the start screen</summary>
    public void Summarise(MatterSession session, MatterSummaryDto summary)
    {
        var json = JsonSerializer.Serialize(summary, BindJson.Options);
        // A saved matter's summary goes on its recent row, keyed by path; an untitled one's goes
        // on its copy row.
        if(session.Location is {} path) _cache.SetRecentSummary(path, json);
        else _cache.SetCopySummary(session.CopyId, json);
    }

    /// <summary>What a cached summary reads back into, or none</summary>
    /// <remarks>A summary that does not read is logged and shown without it</remarks>
    static MatterSummaryDto? ReadSummary(string? stored)
    {
        if(stored is null) return null;
        // Only JsonException is caught; a summary that does not read is logged and becomes null.
        try { return JsonSerializer.Deserialize<MatterSummaryDto>(stored, BindJson.Options); }
        catch(JsonException x)
        {
            Log.Warn($"A stored start screen summary didn't read; shown without it\n{FailureCause.Of(x)}");
            return null;
        }
    }

    /// <summary>Save the matter to its current location</summary>
    public async Task SaveAsync(MatterSession session)
    {
        if(session.ReadOnly) throw new BindQueryException("readOnlyMatter", null);
        // Read-only and untitled sessions are refused; an untitled one has to go through
        // SaveAsAsync.
        var path = session.Location ?? throw new BindQueryException("matterNotSaved", null);
        // Guarded: refused with changedOnDisk if the file changed since it was opened or saved
        // here.
        await SaveToAsync(session, path, guarded: true).ConfigureAwait(false);
        await RememberRecentAsync(session, path).ConfigureAwait(false);
    }

    /// <summary>Save the matter to a path the caller chose, which it then stands for</summary>
    public async Task SaveAsAsync(MatterSession session, string path)
    {
        // Only a fully qualified path ending in .bind, compared case-insensitively, is allowed; a
        // relative a.bind or an absolute a.txt fails with locationNotAllowed.
        if(!Path.IsPathFullyQualified(path) || !path.EndsWith(".bind", StringComparison.OrdinalIgnoreCase))
        {
            throw new BindQueryException("locationNotAllowed", null);
        }
        path = MatterPath.Full(path);
        RequireInRoots(path);
        if(session.ReadOnly) throw new BindQueryException("readOnlyMatter", null);
        // Refused when another open session already stands for the same path, as MatterPath.Same
        // compares them.
        if(_sessions.Values.Any(s => !ReferenceEquals(s, session) && MatterPath.Same(s.Location, path))) throw new BindQueryException("alreadyOpen", null);
        var retired = CopyAt(path);
        // Other copy rows at the path are detached, but never the session's own.
        if(retired is not null && retired.Id != session.CopyId) Detach(retired);

        // Guarded only when saving back to its current location; a different target has no stamp
        // of its own here and is simply overwritten.
        await SaveToAsync(session, path, guarded: MatterPath.Same(session.Location, path)).ConfigureAwait(false);

        var (name, reference) = await session.RunAsync(_ => session.Title(), CancellationToken.None).ConfigureAwait(false);
        // The copy row now points at the new path with the session's current title.
        _cache.PutCopy(new CopyRow(session.CopyId, session.MatterId, path, name, reference,
            LastChangedAt: _clock.UtcNow, Open: true, Summary: null));
        await RememberRecentAsync(session, path).ConfigureAwait(false);
    }

    /// <summary>Whether a path lies under one of the given folders; no folders means anywhere</summary>
    public static bool InRoots(IReadOnlyList<string>? roots, string path)
    => roots is null || roots.Any(r => MatterPath.Full(path)
        .StartsWith(Path.TrimEndingDirectorySeparator(MatterPath.Full(r)) + Path.DirectorySeparatorChar,
            MatterPath.Comparison));

    /// <summary>Whether the path lies under one of the transient folders</summary>
    public bool Transient(string path) => _transientRoots.Count > 0 && InRoots(_transientRoots, path);

    void RequireInRoots(string path)
    {
        // InRoots appends a separator to each trimmed root: with root C:\Matters,
        // C:\Matters\a.bind passes, while C:\MattersOld\a.bind and C:\Matters itself do not.
        if(!InRoots(_matterRoots, path)) throw new BindQueryException("outsideStoreRoot", null);
    }

    /// <summary>Release a session: an untouched untitled draft is deleted, a dirty saved one is saved first</summary>
    public async Task CloseAsync(MatterSession session)
    {
        // An untitled draft whose cache row shows it untouched is deleted instead of kept for
        // recovery.
        if(session.Location is null
           && _cache.Copy(session.CopyId) is { } found && IsUntouched(found))
        {
            await DeleteAsync(session).ConfigureAwait(false);
            return;
        }
        // A saved, dirty, writable session is saved first; a refused or failed save throws here,
        // before disposal, so the session stays open.
        if(session is not null && session.Location is not null && session.Dirty && !session.ReadOnly) await SaveAsync(session).ConfigureAwait(false);
        await session!.DisposeAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Disposes only the cache; sessions still open are not closed here.
    /// </summary>
    public void Dispose() => _cache.Dispose();

    /// <summary>An untitled draft that was never edited and holds no content</summary>
    bool IsUntouched(CopyRow copy)
    {
        // Needs no location, name or reference and a revision of at most 1, read from the live
        // session if open, else from the working copy's meta; a missing or unreadable copy gives
        // long.MaxValue and never qualifies.
        if(copy is not null && copy.Location is null && string.IsNullOrEmpty(copy.Name) && string.IsNullOrEmpty(copy.Reference)
           && (_sessions.TryGetValue(copy.Id, out var open) ? open.Revision : RevisionOf(WorkingCopyOf(copy.Id))) <= 1)
        {
            // Last, none of the Source, Document or Bundle tables may hold a row.
            return HoldsNoContent(WorkingCopyOf(copy.Id));
        }
        return false;
    }

    static bool HoldsNoContent(string workingCopy)
    {
        try
        {
            // Any failure opening or querying returns false below.
            using var c = Connect(workingCopy);
            return new[] { SnapshotEntities.Source, SnapshotEntities.Document, SnapshotEntities.Bundle }
                .All(e => MatterSchema.Scalar(c, $"SELECT 1 FROM {e.Table} LIMIT 1") is null);
        }
        catch(Exception)
        {
            // A copy that no longer reads is never deleted as untouched
            return false;
        }
    }

    void DeleteUntouched(CopyRow copy)
    {
        // A draft with an open session is never deleted here.
        if(_sessions.ContainsKey(copy.Id)) return;
        // If the files can't be deleted the cache row stays, so the draft is considered again in a
        // later listing.
        try { DeleteWithJournal(WorkingCopyOf(copy.Id)); }
        catch(Exception x) when(x is IOException or UnauthorizedAccessException)
        {
            Log.Warn($"Untouched draft {copy.Id} not deleted; left unlisted\n{FailureCause.Of(x)}");
            return;
        }
        // The cache row goes only after its files are gone.
        _cache.RemoveCopy(copy.Id);
    }

    static long RevisionOf(string workingCopy)
    {
        // A missing file reports long.MaxValue, the opposite of untouched, and keeps Connect from
        // creating an empty file.
        if(!File.Exists(workingCopy)) return long.MaxValue;
        try
        {
            using var c = Connect(workingCopy);
            using var command = c.CreateCommand();
            command.CommandText = "SELECT value FROM meta WHERE key = 'revision'";
            // A missing or non-numeric revision reads as 0, which counts toward untouched.
            return long.TryParse(command.ExecuteScalar() as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
        }
        catch(Exception) { return long.MaxValue; }
    }

    /// <summary>An open connection that treats every file as data</summary>
    internal static SqliteConnection Connect(string path)
    {
        // Pooling is off, so disposing a connection releases the file; ReadWriteCreate creates a
        // missing file, so callers check existence first where that matters.
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Pooling = false,
        }.ToString()!);
        connection.Open();
        // Functions and views stored inside a matter file are never trusted
        MatterSchema.Exec(connection, "PRAGMA trusted_schema = OFF");
        return connection;
    }

    string NewDraftId()
    {
        string id;
        // Redrawn while a cache row or a leftover working copy already uses the ID, so a stray
        // file is never reused.
        do id = $"draft-{_cache.Next("draft")}";
        while (_cache.Copy(id) is not null || File.Exists(WorkingCopyOf(id)));
        return id;
    }

    /// <summary>The copy remembered at a path; any further ones are detached from it</summary>
    CopyRow? CopyAt(string path)
    {
        var found = _cache.CopiesAt(path);
        foreach(var stale in found.Skip(1)) Detach(stale);
        // The first row the cache returns for the path is kept and every later one is detached; no
        // rows gives null.
        return found.Count > 0 ? found[0] : null;
    }

    string WorkingCopyOf(string copyId) => Path.Combine(WorkRoot, $"{copyId}.bind~");

    void Detach(CopyRow copy)
    {
        // The working copy forgets the path first, then the cache row drops it, so both agree.
        Untitle(WorkingCopyOf(copy.Id));
        _cache.PutCopy(copy with { Location = null });
    }

    /// <summary>Makes a working copy an untitled draft again by forgetting the file it was saved to</summary>
    internal static void Untitle(string workingCopy)
    {
        // Returns without creating a file when the working copy is gone.
        if(!File.Exists(workingCopy)) return;
        using var database = Connect(workingCopy);
        // secure_delete makes SQLite overwrite the deleted rows' content rather than leave it in
        // free pages.
        MatterSchema.Exec(database, "PRAGMA secure_delete = ON");
        MatterSchema.Exec(database, "DELETE FROM meta WHERE key IN ('location', 'savedRevision', 'fileStamp')");
    }

    /// <summary>The cache's copy rows, rebuilt from the working copies on disk</summary>
    List<CopyRow> ScanWorkingCopies()
    {
        var found = new List<CopyRow>();
        if(!Directory.Exists(WorkRoot)) return found;
        foreach(var path in Directory.EnumerateFiles(WorkRoot, "draft-*.bind~"))
        {
            // Any exception while reading a copy leaves that copy out of the rebuilt rows.
            try
            {
                using var database = Connect(path);
                var id = ReadMeta(database, "matterId");
                // A copy without a valid matter ID is skipped.
                if(!MatterSchema.IsMatterId(id)) continue;
                // The remembered location goes when its file does
                var stored = ReadMeta(database, "location");
                // A remembered location is kept only while its file still exists.
                var location = stored is not null && File.Exists(stored) ? stored : null;
                // Name and reference come from the first matter row's JSON; empty or missing
                // values become null.
                var matter = MatterSchema.Scalar(database, $"SELECT json FROM {SnapshotEntities.Matter.Table} LIMIT 1") is string j ? JsonNode.Parse(j) : null;
                // The copy ID is the file name without .bind~, e.g. draft-12.bind~ gives draft-12;
                // the change time is the file's last write, and Open starts false.
                found.Add(new CopyRow(Path.GetFileName(path)[..^".bind~".Length], id!, location,
                    NullIfEmpty((string?)matter?["name"] ?? ""),
                    NullIfEmpty((string?)matter?["reference"] ?? ""),
                    LastChangedAt: File.GetLastWriteTimeUtc(path), Open: false, Summary: null));
            }
            catch(Exception) { }
        }
        // The same path remembered by several copies: the most recently changed one keeps it
        var held = found.Where(a => a.Location is not null).GroupBy(a => a.Location!, MatterPath.Comparer)
            .Select(g => g.MaxBy(a => a.LastChangedAt)).ToHashSet();
        // Two copies remembering C:\a.bind, changed at 10:00 and 11:00: the 11:00 one keeps the
        // path and the other is listed untitled; only the rows change, not the working copies'
        // meta.
        return found.Select(a => a.Location is not null && !held.Contains(a)
            ? a with { Location = null } : a).ToList();
    }

    /// <summary>
    /// Templates are embedded into the working copy first, then the whole database is vacuumed into
    /// the temporary with the build label, and the save is marked.
    /// </summary>
    Task SaveToAsync(MatterSession session, string path, bool guarded)
    => WriteFileAsync(session, () => path, temp => { EmbedTemplates(session); session.VacuumInto(temp, _writtenBy); }, CancellationToken.None, markSaved: true, guarded: guarded);

    /// <summary>Embeds the Word templates the matter's rule packs refer to, from the content store</summary>
    void EmbedTemplates(MatterSession session)
    {
        var store = new ArtefactStore(Root);
        var embedded = session.EmbeddedHashes().ToHashSet(StringComparer.Ordinal);
        long bytes = 0;
        foreach(var template in TemplateHashes(session))
        {
            // A template's stored copy is the hash the store remembers under its template key,
            // else the template hash itself when that file exists; with neither it is skipped.
            var copy = store.Find(ArtefactStore.Key("template", template)) ?? (File.Exists(store.PathOf(template)) ? template : null);
            if(copy is null) continue;
            // Embedded once per hash; the set holds what was embedded before and what this loop
            // adds.
            if(embedded.Add(copy))
            {
                var content = StoredFile.ReadAllBytes(store.PathOf(copy));
                session.Embed([(copy, content)]);
                bytes += content.Length;
            }
            // When the stored copy differs from the referenced hash, meta maps templateCopy:<hash>
            // to it, written only if absent, so RestoreContent can map it back.
            if(copy != template && session.Meta().All(m => m.Item1 != "templateCopy:" + template))
            {
                session.WriteUnrevised("templateCopy:" + template, copy);
            }
        }
        // Logged only when bytes were actually embedded in this save.
        if(bytes > 0) Log.Info($"Embedded {bytes} bytes of Word templates in {session.CopyId}");
    }

    static IEnumerable<string> TemplateHashes(MatterSession session)
    => session.Snapshot.Rows(SnapshotEntities.RulePack).Select(r =>
    {
        var stored = JsonNode.Parse(r.Json);
        var templates = stored?["templates"];
        // Each rule pack's templates.document.sha256; packs without templates yield null, which
        // OfType drops, and only valid SHA-256 hex survives, once each.
        return templates is null ? null : MatterJson.Str(templates["document"], "sha256");
    }).OfType<string>().Where(Sha256Hex.IsValid).Distinct(StringComparer.Ordinal);

    /// <summary>Write the document's referenced templates into a file already saved, and nothing else</summary>
    internal static Task EmbedIntoSavedAsync(MatterSession session, CancellationToken ct)
    => WriteFileAsync(session, () => session.Location, temp =>
    {
        // The saved file is copied to the temporary and the session embeds into that copy;
        // markSaved is false, so the session's saved state is left as it was.
        System.IO.File.Copy(session.Location!, temp);
        session.EmbedInto(temp);
    }, ct, markSaved: false, guarded: true);

    /// <summary>Write a session's file through a temporary that is then moved over <paramref name="pathOf"/>'s path</summary>
    static async Task WriteFileAsync(MatterSession session, Func<string?> pathOf, Action<string> write, CancellationToken ct, bool markSaved = true, bool guarded = false)
    {
        // Declared outside RunAsync so the catch below can delete a temporary left by a failed
        // write.
        string? temp = null;
        try
        {
            await session.RunAsync(_ =>
            {
                // The path is read inside the session's run; a null path writes nothing and
                // returns.
                var path = pathOf();
                if(path is null) return 0;
                // The guard runs before anything is written or deleted.
                if(guarded) RefuseIfChangedOnDisk(session, path);
                // Temporaries left by an earlier, unfinished write
                foreach(var unfinished in System.IO.Directory.EnumerateFiles(
                    System.IO.Path.GetDirectoryName(path)!,
                    System.IO.Path.GetFileName(path) + ".*.tmp")) TryDelete(unfinished);
                // The temporary sits beside the target as <name>.<guid>.tmp, on the same volume,
                // and matches the clean-up pattern above if left behind.
                temp = $"{path}.{Guid.NewGuid():N}.tmp";
                write.Invoke(temp);
                // The bytes are forced out, not only written: a machine that stops between the rename below and the next
                // write back would otherwise find the rename's directory entry but not the content it points at
                using(var f = new System.IO.FileStream(temp, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite)) f.Flush(flushToDisk: true);
                AtomicFile.MoveOver(temp, path);
                // The stamp is taken after the move, so a later guarded save compares with the
                // file as written here.
                session.Stamp(MatterSession.StampOf(path));
                // Only full saves mark the session saved at this path.
                if(markSaved) session.MarkSaved(path);
                Log.Info($"Saved {session.CopyId} at revision {session.Revision}");
                return 0;
            }, ct).ConfigureAwait(false);
        }
        catch(Exception x) when(x is IOException or UnauthorizedAccessException or SqliteException)
        {
            // IO, access and SQLite failures discard the temporary and become saveFailed; a
            // changedOnDisk refusal is not caught and passes through unchanged.
            if(temp is not null) TryDelete(temp);
            throw new BindQueryException("saveFailed", null);
        }
    }

    /// <summary>Put back into the content store what the matter file embeds and the store has lost</summary>
    void RestoreContent(MatterSession session)
    {
        // Embedded documents that a document version still refers to
        var store = new ArtefactStore(Root);
        // Hashes any document version still names: its own sha256 and the sha256 of its unlocked
        // form.
        var kept = session.Snapshot.Rows(SnapshotEntities.Document).SelectMany(d => JsonNode.Parse(d.Json)?["versions"] as JsonArray ?? new JsonArray()).SelectMany(v => new[] { MatterJson.Str(v, "sha256"), v is null ? null : MatterJson.Str(v["unlocked"], "sha256") }).OfType<string>().ToHashSet(StringComparer.Ordinal);
        // Only embedded blobs that are referenced, valid hex and missing from the store are
        // restored.
        foreach(var hash in session.EmbeddedHashes().Where(h => kept.Contains(h) && Sha256Hex.IsValid(h) && !File.Exists(store.PathOf(h))))
        {
            RestoreEmbedded(session, store, hash);
        }
        // Templates, remembered under their template key when the embedded copy differs
        var meta = session.Meta().ToDictionary(m => m.Item1, m => m.Item2, StringComparer.Ordinal);
        // Templates the store knows neither by template key nor by file.
        foreach(var template in TemplateHashes(session).Where(h => store.Find(ArtefactStore.Key("template", h)) is null && !File.Exists(store.PathOf(h))))
        {
            // The embedded copy may sit under a different hash, recorded in meta by
            // EmbedTemplates; otherwise the template's own hash is used.
            var copy = meta.GetValueOrDefault("templateCopy:" + template) ?? template;
            // Skipped when the hash is invalid, or when its file is missing and restoring the
            // embedded bytes fails.
            if(!Sha256Hex.IsValid(copy) || !File.Exists(store.PathOf(copy)) && !RestoreEmbedded(session, store, copy)) continue;
            // The store learns the mapping, so a later EmbedTemplates finds the copy under the
            // template key.
            if(copy != template) store.Remember(ArtefactStore.Key("template", template), copy);
        }
    }

    static bool RestoreEmbedded(MatterSession session, ArtefactStore store, string hash)
    {
        var bytes = session.Embedded(hash);
        // Bytes are stored only if the session embeds them and their SHA-256 matches the hash they
        // are filed under.
        if(bytes is null || Sha256Hex.Of(bytes) != hash) return false;
        // Put failures from IO or access are logged and reported as false.
        try { store.Put(bytes); return true; }
        catch(Exception x) when(x is IOException or UnauthorizedAccessException)
        {
            Log.Warn($"embedded {hash} not restored to the content store\n{FailureCause.Of(x)}");
            return false;
        }
    }

    /// <summary>How many of a matter's documents were not embedded, for the footer</summary>
    internal int? Unembedded(string path) => _cache.Unembedded(path);
    internal void SetUnembedded(string path, int? count) => _cache.SetUnembedded(path, count);

    static void TryDelete(string path)
    {
        // Best effort: IO and access errors are ignored.
        try { File.Delete(path); } catch(Exception x) when(x is IOException or UnauthorizedAccessException) { }
    }

    MatterSession OpenSession(string copyId, bool rebuild)
    {
        // The connection is disposed if setup fails; otherwise the session takes it.
        var connection = Connect(WorkingCopyOf(copyId));
        try
        {
            // WAL journaling, which is why deleting a working copy also removes its -wal and -shm
            // files.
            MatterSchema.Exec(connection, "PRAGMA journal_mode = WAL");
            // A negative cache_size is in KiB: 16384 KiB, 16 MiB of page cache.
            MatterSchema.Exec(connection, "PRAGMA cache_size = -16384");
            var s = new MatterSession(connection, copyId, WorkingCopyOf(copyId), rebuild, OnSessionClosed);
            // Registered by copy ID, replacing any entry already under that ID.
            _sessions[copyId] = s;
            s.Committed += OnCommitted;
            return s;
        }
        catch { connection.Dispose(); throw; }
    }

    /// <summary>Keep an untitled draft's recovery row in step with its name and reference</summary>
    void OnCommitted(MatterSession session)
    {
        // Only sessions with a draft ID; saved copies get their rows from StandForAsync and
        // SaveAsAsync.
        if (session.DraftId is not { } draftId) return;
        var (name, reference) = session.Title();
        // Empty name or reference is stored as null, matching the scan and IsUntouched's empty
        // checks.
        _cache.PutCopy(new CopyRow(draftId, session.MatterId, null, NullIfEmpty(name), NullIfEmpty(reference),
            LastChangedAt: _clock.UtcNow, Open: true, Summary: null));
    }

    ValueTask OnSessionClosed(MatterSession session)
    {
        // Removed first, so the copy no longer counts as open; a dirty or untitled copy then keeps
        // its files and cache row, only marked closed, for later recovery.
        _sessions.TryRemove(session.CopyId, out _);
        // Saved changes are already in the matter file; only unsaved work is worth keeping
        if(session is not null && session.Location is not null && !session.Dirty)
        {
            // A saved, clean session's working copy and cache row are deleted, since the matter
            // file holds everything.
            DeleteWithJournal(session.WorkingCopy);
            _cache.RemoveCopy(session.CopyId);
        }
        else _cache.SetOpen(session!.CopyId, false);
        return default;
    }

    Task RememberRecentAsync(MatterSession session, string path)
    => session.RunAsync(_ =>
    {
        var (name, reference) = session.Title();
        // Recent entry stamped now, unpinned and without a summary.
        _cache.PutRecent(new RecentRow(path, name, reference, _clock.UtcNow, Pinned: false, Summary: null));
        return 0;
    }, CancellationToken.None);

    /// <summary>A working copy's own facts</summary>
    /// <remarks>
    /// <c>ReadOnly</c>: the file was written by a newer build. <c>Rebuild</c>: its matter table is empty, so the
    /// matter has to be rebuilt before anything reads it.
    /// </remarks>
    private sealed record FileFacts(string MatterId, long Revision, bool ReadOnly, bool Rebuild, string? WrittenBy);

    static FileFacts ReadFacts(string path)
    {
        try
        {
            using var connection = Connect(path);
            // SQLite's quick_check must return the single row ok; anything else is unreadable.
            if(MatterSchema.Scalar(connection, "PRAGMA quick_check") as string != "ok") throw new BindQueryException("unreadableFile", null);
            var userVersion = MatterSchema.UserVersion(connection);
            // user_version 0 or no minReaderVersion in meta is refused, as is a file needing a
            // newer reader: minReaderVersion 3 fails against ReaderVersion 2, while user_version 3
            // with minReaderVersion 2 opens read-only.
            if(userVersion == 0 || ReadMeta(connection, "minReaderVersion") is not { } minReader
                || int.Parse(minReader, CultureInfo.InvariantCulture) > ReaderVersion)
            {
                throw new BindQueryException("unreadableFile", null);
            }
            // Older files are migrated in place, which is why ReadAsync works on a copy.
            if(userVersion < ReaderVersion) MatterSchema.Migrate(connection);
            var matterId = ReadMeta(connection, "matterId");
            var newer = userVersion > ReaderVersion;
            // An empty matter table means it must be rebuilt, so the single-matter check runs on
            // the base table instead.
            var matterEmpty = MatterSchema.Scalar(connection, $"SELECT 1 FROM {SnapshotEntities.Matter.Table} LIMIT 1") is null;
            // Refused when the schema does not match, the matter ID is invalid, any JSON column is
            // invalid, the table holds anything but that one matter, or a newer file would need
            // rebuilding.
            if(!MatterSchema.Matches(connection, newer) || !MatterSchema.IsMatterId(matterId) || !JsonIsValid(connection)
                || !HoldsOnlyMatter(connection, matterEmpty ? SnapshotEntities.Matter.BaseTable : SnapshotEntities.Matter.Table, matterId!)
                || matterEmpty && newer)
            {
                throw new BindQueryException("unreadableFile", null);
            }
            // A missing revision reads as 0; a non-numeric one throws FormatException, caught
            // below.
            return new(matterId!, long.Parse(ReadMeta(connection, "revision") ?? "0", CultureInfo.InvariantCulture), newer,
                matterEmpty, ReadMeta(connection, "writtenBy"));
        }
        catch(Exception x) when(x is SqliteException or FormatException or OverflowException or ArgumentException or System.Text.Json.JsonException)
        {
            // SQLite, number parsing, argument and JSON failures all end as unreadableFile.
            throw new BindQueryException("unreadableFile", null);
        }
    }

    internal static BindQueryException Incompatible(Exception e, string? writtenBy)
    {
        Log.Warn($"A .bind written by {writtenBy ?? "an unknown build"} doesn't fit this build\n{FailureCause.Of(e)}");
        // writtenBy is added as a detail only when known.
        return new BindQueryException("incompatibleFormat", writtenBy is null ? null : new Dictionary<string, object?> { ["writtenBy"] = writtenBy });
    }

    /// <summary>Whether every JSON column in the file holds valid JSON</summary>
    static bool JsonIsValid(SqliteConnection connection)
    {
        // Covers operation payloads and their optional reach, records, matter_records, and both
        // the current and base table of each snapshot entity.
        IEnumerable<string> every =
        [
            "SELECT 1 FROM ops WHERE NOT json_valid(payload) OR (reach IS NOT NULL AND NOT json_valid(reach))",
            "SELECT 1 FROM records WHERE json IS NOT NULL AND NOT json_valid(json)",
            "SELECT 1 FROM matter_records WHERE NOT json_valid(json)",
            .. SnapshotEntities.All.SelectMany(e => new[]
            { $"SELECT 1 FROM {e.Table} WHERE NOT json_valid(json)", $"SELECT 1 FROM {e.BaseTable} WHERE NOT json_valid(json)" }),
        ];
        // Each query gets LIMIT 1; any row found means some JSON is invalid.
        return every.All(sql => MatterSchema.Scalar(connection, $"{sql} LIMIT 1") is null);
    }

    /// <summary>Whether the table holds exactly one row, the matter with the given ID</summary>
    static bool HoldsOnlyMatter(SqliteConnection connection, string table, string matterId)
    {
        using var command = connection.CreateCommand();
        command.CommandText = $"SELECT id, json FROM {table}";
        using var reader = command.ExecuteReader();
        var held = new List<(string, string)>();
        while(reader.Read()) held.Add((reader.GetString(0), reader.GetString(1)));
        // All rows are read; it passes only with exactly one row whose id column and whose JSON
        // object's id string both equal the matter ID, so two rows, or a mismatched JSON id, fail.
        return held is { Count: 1 } && held[0] is var (id, json) && id == matterId
            && JsonNode.Parse(json) is JsonObject o && o["id"] is JsonValue v && v.TryGetValue(out string? written) && written == matterId;
    }

    static string? ReadMeta(SqliteConnection connection, string key)
    {
        using var c = connection.CreateCommand();
        c.CommandText = "SELECT value FROM meta WHERE key = $key";
        c.Parameters.AddWithValue("$key", key);
        // The key is bound as a parameter; a missing row or non-text value gives null.
        return c.ExecuteScalar() as string;
    }

    /// <summary>Whether a working copy has unsaved work or has reached the given revision</summary>
    static bool KeepsOwnWork(string workingCopy, long revision)
    {
        if(!File.Exists(workingCopy)) return false;
        try
        {
            using var c = Connect(workingCopy);
            var current = long.Parse(ReadMeta(c, "revision") ?? "0", CultureInfo.InvariantCulture);
            var saved = long.Parse(ReadMeta(c, "savedRevision") ?? "0", CultureInfo.InvariantCulture);
            return current != saved || current >= revision;
        }
        catch(Exception e) when(e is SqliteException or FormatException or OverflowException)
        {
            return false;
        }
    }

    static void DeleteWithJournal(string file)
    {
        // The database and its WAL and shared-memory sidecars; File.Delete does not throw for an
        // absent file in an existing folder, but other IO errors propagate.
        foreach(var path in new[] { file, file + "-wal", file + "-shm" }) File.Delete(path);
    }

    /// <summary>
    /// Turns empty text into null so missing and empty names are stored alike.
    /// </summary>
    static string? NullIfEmpty(string text) => text.Length == 0 ? null : text;
}
