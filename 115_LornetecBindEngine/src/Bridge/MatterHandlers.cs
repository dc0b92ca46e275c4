/*
 * Routes the create, open, save, close, delete and recent-list requests from BindBridgeRouter onto
 * OpenMatter. The handlers that switch, save, close or delete the current matter run one at a time
 * through SerialAsync. Each session that connects has its starting revision recorded and a commit
 * hook that republishes the "session" state, so listeners see the name, location, dirty flag and
 * suggestion after every commit. Before a matter closes, a start-screen summary is stored unless
 * nothing was committed and the place still matches the remembered one. A recovered copy is kept
 * and marked open again once the close finishes. Nothing is wired until Register runs.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Bridge;

internal sealed class MatterHandlers(BindBridgeRouter router, OpenMatter matters, Lornetec.Bind.Types.Matter? newMatter, string actor,
    Func<MatterSession, Task> firstSaved, Action<MatterSession> opened, Func<MatterSession, ViewMatter> view,
    IOutputDestinations outputs)
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(MatterHandlers));
    /// <summary>
    /// Error keys that SaveResult turns into a refusal result; a BindQueryException with any other
    /// key still propagates to the caller.
    /// </summary>
    private static readonly HashSet<string> HandlerKeys = new() { "readOnlyMatter", "locationNotAllowed", "outsideStoreRoot", "saveFailed", "changedOnDisk" };

    private BindBridgeRouter _router = router;
    private OpenMatter _matters = matters;
    private Lornetec.Bind.Types.Matter? _newMatter = newMatter;
    private string _actor = actor;
    private Func<MatterSession, Task> _firstSaved = firstSaved;
    private Action<MatterSession> _opened = opened;
    private Func<MatterSession, ViewMatter> _view = view;
    private IOutputDestinations _outputs = outputs;
    /// <summary>
    /// Revision of the session when it connected. Later revisions are compared with it to tell
    /// whether anything was committed since opening.
    /// </summary>
    private long _sessionRevision;

    // The place the open record belongs to, stored with its start screen summary.
    private MatterPlaceDto? _recordPlace;

    // The stored summary the record was opened with, and whether it was recovered.
    private MatterHandlers.Remembered? _remembered;

    // A recovered copy to mark open again once the matter has closed.
    private string? _keptCopyId;

    /// <summary>
    /// Subscribes to the OpenMatter lifecycle events and registers every request handler on the
    /// router.
    /// </summary>
    public void Register()
    {
        _matters.Opened += Connected;
        _matters.Closing += HandOverOpenFile;
        // After close, the kept recovered copy is marked open in the store and the id is cleared,
        // so each kept copy is marked only once.
        _matters.Closed += () =>
        {
            var copyId = _keptCopyId;
            if (copyId != null) _matters.Store.MarkOpen(copyId);
            _keptCopyId = null;
        };

        _router.Handle<object, MatterOpenResult>("matter.create", (_, _, _) => Serial(async () =>
        {
            // A fresh id and a blanked template give an empty matter, which becomes the current
            // session and is then published.
            var id = _matters.Store.NewMatterId();
            var matter = CreateMatter(id);
            var session = await _matters.SwitchToAsync(() => _matters.Store.CreateAsync(matter)).ConfigureAwait(false);
            return await Open(session).ConfigureAwait(false);
        }));

        // Start a record from another record: only the matter is borrowed, ids and history are fresh (CreateFrom.Matter).
        _router.Handle<MatterCreateFromRequest, MatterOpenResult>("matter.createFrom", (request, _, _) => Serial(async () =>
        {
            // The source path is checked before switching, so an unreadable source leaves the
            // current matter open.
            var path = _matters.Store.Readable(Where(request.Location));
            var session = await _matters.SwitchToAsync(async () =>
            {
                var source = (await _matters.Store.ReadAsync(path).ConfigureAwait(false)).Matter;
                // The new record inherits the bundle id from the source's recent-list entry, taken
                // from the place stored when it was last closed; it is null when there is no such
                // entry.
                var bundleId = _matters.Store.Recent().FirstOrDefault(r => r.Location is MatterLocationLocalDto local && MatterPath.Same(local.Path, path))?.LastClosed?.Place?.BundleId;
                var matter = CreateFrom.Matter(source, _matters.Store.NewMatterId(), bundleId, _actor, MatterJson.IsoNow(_matters.Store.Clock.UtcNow));
                // The borrowed matter is wrapped in an import dump and booted through
                // FakeJsonImporter, so it enters the store as an import would.
                var dump = new JsonObject
                {
                    ["format"] = "bind-fake-json",
                    ["version"] = 1,
                    ["matter"] = JsonSerializer.SerializeToNode(matter, BindJson.Options),
                };
                return await FakeJsonImporter.BootAsync(_matters.Store, dump.ToJsonString()).ConfigureAwait(false);
            }).ConfigureAwait(false);
            return await Open(session).ConfigureAwait(false);
        }));

        _router.Handle<MatterOpenRequest, MatterOpenResult>("matter.open", (request, _, _) => Serial(async () =>
        {
            // A DMS document is fetched before switching, so a failed fetch leaves the open matter alone.
            var bytes = request is MatterOpenRequestLocation { Location: MatterLocationDmsDto { DocumentId: { } document } dms }
                ? await _outputs.FetchAsync(dms.System, document).ConfigureAwait(false)
                : null;
            // Filled in only inside the opener delegates, so it is set only when SwitchToAsync
            // actually runs them.
            MatterHandlers.Remembered? remembered = null;
            Func<Task<MatterSession>> open;
            // A draft's stored summary and its recovered flag are looked up by id; when no draft
            // matches, remembered stays null.
            if (request is MatterOpenRequestDraftId draft)
            {
                open = () =>
                {
                    remembered = _matters.Store.Drafts().Where(d => d.DraftId == draft.DraftId)
                        .Select(d => new MatterHandlers.Remembered(d.LastClosed, d.Recovered)).FirstOrDefault();
                    return Task.FromResult(_matters.Store.OpenDraft(draft.DraftId));
                };
            }
            else if (request is MatterOpenRequestLocation { Location: MatterLocationLocalDto local } && _matters.Store.Readable(local.Path) is { } path)
            {
                // For a transient path, ReadCopy reads the bytes now, before switching, so an
                // unreadable file fails without touching the open matter.
                open = _matters.Store.Transient(path)
                    ? ReadCopy(path)
                    : () =>
                    {
                        // A regular file takes its summary from the recent-list entry with the
                        // same path and is never treated as recovered.
                        remembered = new MatterHandlers.Remembered(_matters.Store.Recent().FirstOrDefault(r => r.Location is MatterLocationLocalDto x && MatterPath.Same(x.Path, path))?.LastClosed, false);
                        return _matters.Store.OpenAsync(path);
                    };
            }
            else if (bytes is not null)
            {
                open = () => _matters.Store.OpenCopyAsync(bytes);
            }
            else
            {
                // Any other location kind is refused.
                throw new BindQueryException("notInDemo");
            }

            var session = await _matters.SwitchToAsync(open).ConfigureAwait(false);
            // These are assigned only after the switch returns, so the reset in Connected cannot
            // undo them if Opened fires during the switch.
            _remembered = remembered;
            _recordPlace = remembered?.Summary?.Place;
            var result = await Open(session).ConfigureAwait(false);
            // The open callback runs only after the session state has been published.
            _opened(session);
            return result;
        }));

        _router.HandleInMatter<MatterSetNameRequest, object?>("matter.setName", (session, request, _, _) =>
        {
            var s = (MatterSession)(object)session;
            // Only an unsaved record is renamed here; for a record with a location the request
            // does nothing and still succeeds.
            if (s.Location is null) Rename(s, request.Name, request.Reference);
            return null;
        });

        _router.Handle<object, SaveResultDto>("matter.save", (_, _, _) => Serial(async () =>
        {
            var session = CurrentSession();
            // A record with no location cannot be saved in place and must go through saveAs.
            if (session.Location is null) return Refused("matterNotSaved");
            return await SaveResult(session, () => _matters.Store.SaveAsync(session)).ConfigureAwait(false);
        }));

        _router.Handle<SaveMatterDto, SaveResultDto>("matter.saveAs", (request, _, _) => Serial(async () =>
        {
            var session = CurrentSession();
            if (request.Location is not MatterLocationLocalDto local) return Refused("notInDemo");
            // Whether this saveAs gives the record its first location; _firstSaved runs only then,
            // and only when the save succeeded.
            var first = session.Location is null;
            var result = await SaveResult(session,
                // The name is set and committed first, so the save finds the record named.
                async () =>
                {
                    await session.RunAsync(_ => Rename(session, request.Name, request.Reference), CancellationToken.None).ConfigureAwait(false);
                    await _matters.Store.SaveAsAsync(session, local.Path).ConfigureAwait(false);
                }).ConfigureAwait(false);
            if (first && result is SaveResultOkDto) await _firstSaved(session).ConfigureAwait(false);
            return result;
        }));

        _router.Handle<object, object?>("matter.close", (_, _, _) => Serial(async () =>
        {
            // The account is read before closing, since Current no longer gives this session
            // afterwards.
            var account = await CurrentAccountAsync().ConfigureAwait(false);
            await _matters.CloseAsync().ConfigureAwait(false);
            // Dirty survives only for an unsaved record. For example, a saved record published as
            // dirty is reported clean, while an unsaved dirty one stays dirty.
            if (account is not null) _router.PublishState("session", account with { Dirty = account.Location == null && account.Dirty });
            return (object?)null;
        }));

        // These list reads are not serialised with the matter switches.
        _router.Handle<object, IReadOnlyList<MatterDraftDto>>("matter.drafts", (_, _, _) => Task.FromResult(_matters.Store.Drafts()));
        _router.Handle<object, IReadOnlyList<RecentMatterDto>>("matter.recent", (_, _, _) => Task.FromResult(_matters.Store.Recent()));

        _router.HandleInMatter<MatterPlaceDto, object?>("matter.setPlace", (_, request, _, _) =>
        {
            // The place is only held in memory; HandOverOpenFile stores it in the summary and
            // compares it with the remembered place.
            _recordPlace = request;
            return null;
        });

        _router.Handle<MatterPinRequest, object?>("matter.pin", (request, _, _) =>
        {
            // Where refuses any location that is not local with "notInDemo"; the same applies to
            // removeRecent.
            _matters.Store.Pin(Where(request.Location), request.Pinned);
            return Task.FromResult<object?>(null);
        });

        _router.Handle<MatterRemoveRecentRequest, object?>("matter.removeRecent", (request, _, _) =>
        {
            _matters.Store.RemoveRecent(Where(request.Location));
            return Task.FromResult<object?>(null);
        });

        // Only a path the recent list holds, and that still exists, is revealed.
        _router.Handle<MatterRevealRequest, object?>("matter.reveal", (request, _, _) =>
        {
            var path = Where(request.Location);
            if (!_matters.Store.Recent().Any(r => r.Location is MatterLocationLocalDto x && MatterPath.Same(x.Path, path)) || !File.Exists(path)) throw new BindQueryException("notFound");
            _outputs.Open(path);
            return Task.FromResult<object?>(null);
        });

        _router.HandleInMatter<object, DeletePreviewDto>("matter.deletePreview", (session, _, _, _) => DeletionEntities((MatterSession)(object)session));

        _router.Handle<object, object?>("matter.delete", (_, _, _) => Serial(async () =>
        {
            // Called only for its throw, so deleting with no matter open fails with
            // "matterNotOpen".
            CurrentSession();
            var account = await CurrentAccountAsync().ConfigureAwait(false);
            await _matters.DeleteAsync().ConfigureAwait(false);
            // The account is non-null here because the check above already threw if no session was
            // open.
            _router.PublishState("session", account! with { Location = null });
            return (object?)null;
        }));
    }

    /// <summary>
    /// Exposes the close-time bookkeeping: the current place, the remembered summary and the
    /// starting revision.
    /// </summary>
    internal object? CloseState => new { Place = _recordPlace, Remembered = _remembered, Revision = _sessionRevision };

    private Task<T> Serial<T>(Func<Task<T>> op) => _matters.SerialAsync(op);

    /// <summary>
    /// Runs for each newly opened session: records its revision as the clean baseline, forgets the
    /// previous record's place and summary, and hooks commits to republish.
    /// </summary>
    private void Connected(MatterSession session)
    {
        _sessionRevision = session.Revision;
        _recordPlace = null;
        _remembered = null;
        session.Committed += OnCommit;
    }

    private void OnCommit(MatterSession session) => Publish(session);

    /// <summary>
    /// Reads the whole file eagerly and maps I/O and access failures to "unreadableFile"; the
    /// returned opener only opens a copy from those bytes.
    /// </summary>
    private Func<Task<MatterSession>> ReadCopy(string path)
    {
        byte[] bytes;
        try
        {
            bytes = File.ReadAllBytes(path);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            throw new BindQueryException("unreadableFile");
        }
        return () => _matters.Store.OpenCopyAsync(bytes);
    }

    // Stores the start screen summary of the record being handed over.
    private async Task HandOverOpenFile()
    {
        var session = _matters.Current;
        if (session is null || session.Closed) return;
        var remembered = _remembered;
        // The stored summary is reused only when a summary was remembered, the revision has not
        // moved since connecting, and the place equals the remembered summary's place.
        if (remembered is not null && session.Revision == _sessionRevision && Equals(_recordPlace, remembered.Summary?.Place))
        {
            // Nothing committed and the place unchanged: the stored summary still holds.
            if (remembered.Open) _keptCopyId = session.CopyId;
            return;
        }
        // The summary is built inside the session and stored; any failure is logged and swallowed,
        // so closing goes on without a summary.
        try
        {
            var summary = await session.RunAsync(_ =>
            {
                var matterView = _view(session);
                return new MatterSummaryDto
                {
                    ClosedAt = MatterJson.IsoNow(_matters.Store.Clock.UtcNow),
                    Place = _recordPlace,
                    Bundles = BundleViews.List(matterView).Select(StartRow).ToList(),
                    DmsSystems = matterView.Library.Select(d => d.Source).OfType<SourceRefDms>().Select(r => r.System).Distinct().ToList(),
                };
            }, CancellationToken.None).ConfigureAwait(false);
            _matters.Store.Summarise(session, summary);
        }
        catch (Exception e)
        {
            Log.Warn("No start screen summary kept for " + session.MatterId + "\n" + FailureCause.Of(e));
        }
    }

    private MatterSession CurrentSession() => _matters.Current ?? throw new BindQueryException("matterNotOpen");

    /// <summary>
    /// Gives null when no matter is open; otherwise builds the account inside the session.
    /// </summary>
    private async Task<SessionDto?> CurrentAccountAsync()
    {
        var session = _matters.Current;
        if (session is null) return null;
        return await session.RunAsync(_ => SessionAccount(session), CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>
    /// Republishes the current session's state, and does nothing when no matter is open.
    /// </summary>
    internal async Task PublishOpenAsync()
    {
        var session = _matters.Current;
        if (session is null) return;
        await session.RunAsync(_ => Publish(session), CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the account, publishes it as "session" state and returns it so Open can put it in the
    /// result.
    /// </summary>
    private SessionDto Publish(MatterSession session)
    {
        var account = SessionAccount(session);
        _router.PublishState("session", account);
        return account;
    }

    private async Task<MatterOpenResult> Open(MatterSession session)
    {
        var account = await session.RunAsync(_ => Publish(session), CancellationToken.None).ConfigureAwait(false);
        return new() { Session = account };
    }

    /// <summary>
    /// Runs the save, turns a handled refusal key into a refused result, and on success republishes
    /// so the location and dirty flag refresh.
    /// </summary>
    private async Task<SaveResultDto> SaveResult(MatterSession session, Func<Task> save)
    {
        try
        {
            await save().ConfigureAwait(false);
        }
        catch (BindQueryException e) when (HandlerKeys.Contains(e.Key)) { return Refused(e.Key); }
        await session.RunAsync(_ => Publish(session), CancellationToken.None).ConfigureAwait(false);
        return new SaveResultOkDto();
    }

    private static SaveResultDto Refused(string key) => new SaveResultNotOkDto { Refused = new RefusalDto { ReasonKey = key } };

    /// <summary>
    /// Returns 0 only to give TransactUnrevised a value. It does nothing when the name is unchanged
    /// and the reference is null or unchanged. A null reference keeps the current one, so name "A"
    /// with a null reference on a record already named "A" skips the transaction.
    /// </summary>
    private static int Rename(MatterSession session, string name, string? reference)
    {
        var (currentName, currentReference) = session.Title();
        if (name == currentName && (reference == null || reference == currentReference)) return 0;
        return session.TransactUnrevised(() =>
        {
            session.Snapshot.Bake(SnapshotEntities.Matter, session.MatterId, fields =>
            {
                // A missing matter row stays missing rather than being created.
                if (fields == null) return null;
                fields["name"] = name;
                if (reference != null) fields["reference"] = reference;
                return fields;
            }, "");
            OperationEngine.Renamed(session, name, reference);
            return 0;
        });
    }

    private SessionDto SessionAccount(MatterSession session)
    {
        // Reads the matter row's JSON; Str turns empty name and reference values into null.
        var record = JsonNode.Parse(session.Snapshot.Get(SnapshotEntities.Matter, session.MatterId, "").Json)!.AsObject();
        return new SessionDto
        {
            Name = Str((string?)record["name"]),
            Reference = Str((string?)record["reference"]),
            Location = session.Location is { } l ? new MatterLocationLocalDto { Path = l } : null,
            // An unsaved record is dirty once anything was committed since it was opened.
            Dirty = session.Location == null ? session.Revision != _sessionRevision : session.Dirty,
            ReadOnly = session.ReadOnly,
            Suggested = Str((string?)record["name"]) == null
                ? Suggestion(session, Str(((string?)record["case"]?["caseTitle"])?.Trim()))
                : null,
        };
    }

    // The counts a delete would lose, after the record's own file.
    private static DeletePreviewDto DeletionEntities(MatterSession session)
    {
        var snapshot = session.Snapshot;
        var bundles = snapshot.Rows(SnapshotEntities.Bundle);
        var counts = new[]
        {
            ("matterDocuments", snapshot.Rows(SnapshotEntities.Document).Count),
            ("matterBundles", bundles.Count), ("matterFinals", bundles.Sum(b => JsonNode.Parse(b.Json)?["finals"]?.AsArray().Count ?? 0)),
            ("matterChanges", session.Log.Ops().Count(o => o.GroupId is null)),
        };
        var lost = new List<ChangeItemDto>();
        var location = session.Location;
        if (location is not null) lost.Add(new() { Kind = "matterFile", Params = new Dictionary<string, object> { ["path"] = location } });
        lost.AddRange(counts.Where(c => c.Item2 > 0)
            .Select(c => new ChangeItemDto { Kind = c.Item1, Params = new Dictionary<string, object> { ["count"] = c.Item2 } }));
        return new() { Lost = lost, SuggestArchive = false };
    }

    /// <summary>
    /// Copies the bundle summary fields the start screen shows into a start row.
    /// </summary>
    private static StartBundleDto StartRow(BundleSummaryDto b) => new() { BundleId = b.BundleId, Name = b.Name, State = b.State, LatestFinal = b.LatestFinal, PendingCount = b.PendingCount };

    // The case title first, then the first source added, then the first bundle title.
    private static SessionSuggestedDto? Suggestion(MatterSession session, string? caseTitle)
    {
        var addSource = session.Log.OpsInState(OperationStates.Column(OperationState.Created)).FirstOrDefault(o => o.Kind == "addSource");
        var fromSource = addSource is not null && JsonNode.Parse(addSource.PayloadJson) is JsonObject x
            ? (string?)x["kind"] switch
            {
                "dmsWorkspace" => new SessionSuggestedDto { Name = (string?)x["name"], Reference = (string?)x["clientMatter"] },
                "folder" when (string?)x["path"] is { } path => new SessionSuggestedDto { Name = path.Split('\\', '/').LastOrDefault(s => s.Length > 0) ?? path },
                _ => null,
            }
            : null;
        if (caseTitle is not null) return new SessionSuggestedDto { Name = caseTitle, Reference = fromSource?.Reference };
        if (fromSource is not null) return fromSource;
        var bundle = session.Snapshot.Rows(SnapshotEntities.Bundle).OrderBy(r => r.Idx)
            .Select(r => Str(((string?)JsonNode.Parse(r.Json)?["details"]?["bundleTitle"])?.Trim()))
            .FirstOrDefault(t => t is not null);
        return bundle is not null ? new SessionSuggestedDto { Name = bundle } : null;
    }

    /// <summary>
    /// Treats both null and empty strings as absent.
    /// </summary>
    private static string? Str(string? s) => s is { Length: > 0 } ? s : null;
    private static string Where(MatterLocationDto location) => location is MatterLocationLocalDto local ? local.Path : throw new BindQueryException("notInDemo");

    /// <summary>
    /// Clears every part of the template except redaction sets that carry a preset; with no
    /// template, creation is refused as "notImplemented".
    /// </summary>
    private Lornetec.Bind.Types.Matter CreateMatter(string matterId)
    {
        var template = _newMatter ?? throw new BindQueryException("notImplemented");
        return template with { Id = matterId, Name = "", Reference = "", Case = new CaseDetails { CaseTitle = "", ClaimNumber = "", Court = "", Parties = [] },
            Sources = [], Library = [], Bundles = [], RulePacks = [], AssignedIdentifiers = [], CustomAudiences = [],
            RedactionSets = template.RedactionSets.Where(s => s.Preset is not null).ToList(), Terms = [], Marks = [], Operations = [], Records = [] };
    }

    /// <summary>
    /// Open carries the recovered flag, which is true only for recovered drafts.
    /// </summary>
    private sealed record Remembered(MatterSummaryDto? Summary, bool Open);
}
