/*
 * Keeps the job rows shown for matter sessions and publishes them, merged with document
 * preparation state, as the "jobs.active" bridge state. Rows live in one list guarded by a single
 * lock. Add, Ended, ShowNow and the terminal-state methods write rows, Patch rewrites one row by
 * job id, and Push builds the published list and runs the publish on the session through RunAsync.
 * Progress and preparation changes go through ScheduleFrame, which queues at most one Flush at a
 * time, and Flush pushes for the current session. Retried sets a thread-static claim so that an
 * Add made by its start callback on the same thread replaces the old row instead of sitting beside
 * it.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Time;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Jobs;

internal sealed class ActiveJobs(BindBridgeRouter router, IMatterSessionResolver sessions, PreparationStates prepared, JobRetries retries, IScheduler scheduler)
{
    /// <summary>
    /// Guards _entries, _pendingFrame, _frameSeq and _frame; publishing and scheduler calls are
    /// made after leaving it.
    /// </summary>
    private readonly Lock _gate = new();
    private readonly List<Entry> _entries = [];
    private readonly JobRetries _retries = retries;
    private readonly PreparationStates _prepared = prepared;
    private IScheduler _scheduler = scheduler;
    private IMatterSessionResolver _sessions = sessions;
    private IDisposable? _frame;
    private BindBridgeRouter _router = router;
    [ThreadStatic]
    private static string? _claiming;
    /// <summary>
    /// Non-zero while a Flush is queued and then holds that frame's token from _frameSeq; Flush
    /// resets it to zero.
    /// </summary>
    private long _pendingFrame;
    private long _frameSeq;

    private static readonly ILog Log = LogManager.GetLogger(typeof(ActiveJobs));

    public void Add(IMatterSession session, JobSummaryDto row, Func<string?>? retry = null)
    {
        using (_gate.EnterScope())
        {
            // Removing the claimed id here and clearing the claim tells Retried that the new row
            // replaced the old one, so it skips its own Remove and extra push.
            if (_claiming is { } id)
            {
                _entries.RemoveAll(e => e.Row.JobId == id);
                _claiming = null;
            }

            _entries.Add(new Entry(session, row, retry));
        }

        // Push reads preparation state and dispatches onto the session, so it runs outside the
        // lock.
        Push(session);
    }

    /// <summary>
    /// When the payload is neither completed nor failed, the row is stored but nothing is pushed.
    /// </summary>
    public void Ended(IMatterSession session, JobSummaryDto row, object payload)
    {
        Upsert(new Entry(session, row, null));
        Finished(payload);
    }

    /// <summary>
    /// Publishes on the calling thread, without the current-session check that Push makes.
    /// </summary>
    public void ShowNow(IMatterSession session, JobSummaryDto row)
    {
        Upsert(new Entry(session, row, null));
        _router.PublishState<IReadOnlyList<JobSummaryDto>>("jobs.active", Rows(session));
    }

    /// <summary>
    /// Publishes even when no row had this id.
    /// </summary>
    public void DropNow(IMatterSession session, string jobId)
    {
        using (_gate.EnterScope())
        {
            _entries.RemoveAll(e => e.Row.JobId == jobId);
        }

        _router.PublishState<IReadOnlyList<JobSummaryDto>>("jobs.active", Rows(session));
    }

    internal List<JobSummaryDto> AllRows()
    {
        using (_gate.EnterScope())
        {
            // Returns a copy so callers can iterate after the lock is released.
            return _entries.Select(e => e.Row).ToList();
        }
    }

    internal JobSummaryDto? Row(string jobId)
    {
        using (_gate.EnterScope())
        {
            return _entries.Find(e => e.Row.JobId == jobId)?.Row;
        }
    }

    private void Upsert(Entry entry)
    {
        using (_gate.EnterScope())
        {
            // Replacing by job id also replaces the stored Retry; both callers pass null, so a
            // registered retry is lost.
            var i = _entries.FindIndex(e => e.Row.JobId == entry.Row.JobId);
            if (i < 0)
            {
                _entries.Add(entry);
            }
            else
            {
                _entries[i] = entry;
            }
        }
    }

    public void Progress(JobProgressDto progress)
    {
        // Only Running rows take progress; for other states the patch returns null and no frame is
        // scheduled. Phase is parsed case-insensitively and only for conversion jobs, and
        // Enum.Parse throws on an unknown name.
        if (Patch(progress.JobId, e => e.Row.State == JobState.Running ? e with
        {
            Row = e.Row with
            {
                Progress = new JobSummaryProgressDto
                {
                    Done = progress.Done,
                    Total = progress.Total,
                    Phase = e.Row.Kind == JobKind.conversions ? Enum.Parse<ExportPhase>(progress.Phase, true) : null
                }
            }
        } : null) is not null)
        {
            // Progress is batched into the next frame rather than pushed per event.
            ScheduleFrame();
        }
    }

    public void Finished(object payload)
    {
        // A completed row's progress is filled to its total, so 7 of 10 becomes 10 of 10, and its
        // result is flattened by ToParams.
        Entry? entry = payload switch
        {
            JobCompletedDto c => Patch(c.JobId, e => e with
            {
                Row = e.Row with
                {
                    State = JobState.Completed,
                    Cancellable = false,
                    Progress = e.Row.Progress is { } p ? p with { Done = p.Total } : null,
                    Result = ToParams(c.Result)
                }
            }),
            JobFailedDto f => Patch(f.JobId, e => e with
            {
                Row = e.Row with
                {
                    State = JobState.Failed, ErrorKey = f.ErrorKey, Cancellable = false, Retryable = f.Retryable
                }
            }),
            _ => null
        };

        // An unknown payload type or job id yields null and nothing is pushed.
        if (entry is not null)
        {
            Push(entry.Session);
        }
    }

    // A cancelled row stays listed; it becomes retryable when a retry was registered for it.
    public void Cancelled(string jobId)
    {
        // Progress is cleared because a cancelled row no longer reports any.
        var entry = Patch(jobId, e => e with
        {
            Row = e.Row with
            {
                State = JobState.Cancelled, Cancellable = false, Retryable = e.Retry is not null, Progress = null
            }
        });
        if (entry is null)
        {
            return;
        }

        if (entry.Retry is { } retry)
        {
            // Hands the retry callback and its session to JobRetries for later use.
            _retries.Offer(jobId, entry.Session, retry);
        }

        Push(entry.Session);
    }

    /// <summary>
    /// Returns the id from start. If start added no row, the claim is still set and the old row is
    /// removed and pushed here.
    /// </summary>
    public string Retried(string jobId, Func<string?> start)
    {
        _claiming = jobId;
        try
        {
            var id = start();
            if (_claiming is not null)
            {
                Remove(jobId);
            }

            return id;
        }
        finally
        {
            // Cleared even when start throws, in which case the old row stays listed.
            _claiming = null;
        }
    }

    private void Remove(string jobId)
    {
        Entry? entry;
        using (_gate.EnterScope())
        {
            entry = _entries.Find(e => e.Row.JobId == jobId);
            if (entry is not null)
            {
                _entries.Remove(entry);
            }
        }

        if (entry is not null)
        {
            Push(entry.Session);
        }
    }

    public void PreparationChanged()
    {
        ScheduleFrame();
    }

    /// <summary>
    /// Clears the rows of every session, not just this one, before publishing for the opened
    /// session.
    /// </summary>
    public void Opened(IMatterSession session)
    {
        Clear();
        Push(session);
    }

    public void Clear()
    {
        using (_gate.EnterScope())
        {
            _entries.Clear();
        }
    }

    internal bool FramePending
    {
        get
        {
            using (_gate.EnterScope())
            {
                return _pendingFrame != 0;
            }
        }
    }

    private Entry? Patch(string jobId, Func<Entry, Entry?> patch)
    {
        using (_gate.EnterScope())
        {
            var i = _entries.FindIndex(e => e.Row.JobId == jobId);
            // A patch that returns null leaves the row unchanged and reports null to the caller.
            if (i < 0 || patch(_entries[i]) is not { } updated)
            {
                return null;
            }

            _entries[i] = updated;
            return updated;
        }
    }

    // Coalesces bursts of progress and preparation changes into one publish per frame.
    private void ScheduleFrame()
    {
        long token;
        using (_gate.EnterScope())
        {
            // A frame is already queued and will pick up this change when it flushes.
            if (_pendingFrame != 0)
            {
                return;
            }

            _pendingFrame = ++_frameSeq;
            token = _pendingFrame;
        }

        // Flush can run before the handle is stored. For example, with token 3, if Flush resets
        // _pendingFrame to 0 first, the check 0 == 3 fails and the stale handle is dropped.
        var handle = _scheduler.Schedule(EventCoalescer.Frame, Flush);
        using (_gate.EnterScope())
        {
            if (_pendingFrame == token)
            {
                _frame = handle;
            }
        }
    }

    private void Push(IMatterSession session)
    {
        // The snapshot is taken on the caller's thread, before the work is dispatched to the
        // session.
        var taken = TakePush(session);
        Task task;
        try
        {
            task = session.RunAsync<bool>(_ =>
            {
                // If another session became current before this runs, nothing is published.
                if (_sessions.Current is { } current && !ReferenceEquals(current, session))
                {
                    return false;
                }

                _router.PublishState<IReadOnlyList<JobSummaryDto>>("jobs.active", RowsFor(session, taken));
                return true;
            }, CancellationToken.None);
        }
        catch (ObjectDisposedException)
        {
            // A disposed session is skipped without publishing or logging.
            return;
        }

        // Only faulted tasks are logged; success and cancellation are ignored.
        task.ContinueWith(t => Log.Warn("jobs.active not published\n" + (t.Exception is { } e ? FailureCause.Of(e) : "")), CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
    }

    private List<JobSummaryDto> Rows(IMatterSession session)
    {
        return RowsFor(session, TakePush(session));
    }

    private (List<PrepareChangedEvent> taken, List<JobSummaryDto> rows) TakePush(IMatterSession session)
    {
        // Preparation state is read before the lock is taken.
        var taken = _prepared.All();
        using (_gate.EnterScope())
        {
            var rows = _entries.Where(e => ReferenceEquals(e.Session, session)).Select(e => e.Row).ToList();
            return (taken, rows);
        }
    }

    private static List<JobSummaryDto> RowsFor(IMatterSession session,
        (List<PrepareChangedEvent> taken, List<JobSummaryDto> jobRows) taken)
    {
        var docs = PrepLabels(session, taken.taken);
        var converts = docs.Keys.ToList();
        // Failed and skipped preparations each become their own row and are left out of the
        // running count.
        var real = converts.Where(p => p.State is PreparationState.Failed or PreparationState.skipped).ToList();
        List<JobSummaryDto> rows = [];
        // Worked example: five labelled events, one failed, one skipped, two ready and one running
        // give a prepare row with count 3 and progress 2 of 3.
        if (converts.Any(p => p.State is PreparationState.idle or PreparationState.Running))
        {
            rows.Add(new JobSummaryDto
            {
                JobId = "prep",
                Kind = JobKind.prepare,
                State = JobState.Running,
                Params = new Dictionary<string, object> { ["count"] = converts.Count - real.Count },
                Progress = new JobSummaryProgressDto
                {
                    Done = converts.Count(p => p.State == PreparationState.Ready),
                    Total = converts.Count - real.Count
                },
                Cancellable = false,
                Retryable = false
            });
        }

        // Skipped maps to the Converted error key. Otherwise Reason is parsed by its name, which
        // throws if JobErrorKey has no member of that name.
        rows.AddRange(real.Select(p => new JobSummaryDto
        {
            JobId = "prep-" + p.DocumentId,
            Kind = JobKind.singleConversion,
            State = JobState.Failed,
            Params = new Dictionary<string, object> { ["document"] = docs[p] },
            DocumentId = p.DocumentId,
            ErrorKey = p.State == PreparationState.skipped
                ? JobErrorKey.Converted
                : p.Reason is { } r
                    ? Enum.Parse<JobErrorKey>(r.ToString())
                    : (JobErrorKey?)null,
            Page = p.Page,
            Cancellable = false,
            Retryable = p.Retryable.GetValueOrDefault()
        }));
        // Job rows come after the preparation rows in the published list.
        rows.AddRange(taken.jobRows);
        return rows;
    }

    // Only events matching the document's adopted version get a label, so stale events are left out.
    private static Dictionary<PrepareChangedEvent, string> PrepLabels(IMatterSession session, List<PrepareChangedEvent> batch)
    {
        // Keys are compared by reference, so two events with equal values stay separate.
        Dictionary<PrepareChangedEvent, string> labels =
            new(ReferenceEqualityComparer.Instance);
        // Sessions of any other type produce no labels and so no preparation rows.
        if (session is not MatterSession m)
        {
            return labels;
        }

        foreach (var g in batch.GroupBy(p => p.DocumentId))
        {
            var row = m.Snapshot.Get(SnapshotEntities.Document, g.Key, "");
            if (row is null || JsonNode.Parse(row.Json) is not { } j)
            {
                continue;
            }

            // At most one event per document is kept: the first whose SourceVersion equals the
            // document's adoptedVersion.
            if (g.FirstOrDefault(p => p.SourceVersion == MatterJson.Int(j, "adoptedVersion")) is not { } p)
            {
                continue;
            }

            labels[p] = MatterJson.Str(j, "title") ?? "";
        }

        return labels;
    }

    /// <summary>
    /// Keeps the top-level fields of the serialized result. Arrays become their counts, strings and
    /// numbers become string and double, and booleans become the text "true" or "false"; objects
    /// and nulls are dropped. For example {"files":[a,b],"ok":true} gives files=2 and ok="true".
    /// </summary>
    private static Dictionary<string, object>? ToParams(object? result)
    {
        return result is not null && JsonSerializer.SerializeToNode(result, BindJson.Options) is JsonObject o
            ? o.Where(f => f.Value is JsonArray ||
                           f.Value?.GetValueKind() is JsonValueKind.String or JsonValueKind.Number
                               or JsonValueKind.True or JsonValueKind.False)
                .ToDictionary(f => f.Key, f => f.Value is JsonArray x
                    ? (object)x.Count
                    : f.Value!.GetValueKind() == JsonValueKind.String
                        ? f.Value.GetValue<string>()
                        : f.Value.GetValueKind() == JsonValueKind.Number
                            ? (object)f.Value.GetValue<double>()
                            : f.Value.GetValueKind() == JsonValueKind.True ? "true" : "false")
            : null;
    }

    private void Flush()
    {
        using (_gate.EnterScope())
        {
            // Cleared before pushing so that a change during the push schedules a fresh frame.
            _pendingFrame = 0;
            _frame = null;
        }

        if (_sessions.Current is { } session)
        {
            Push(session);
        }
    }

    /// <summary>
    /// A non-null Retry makes the row retryable when it is cancelled and is offered to JobRetries.
    /// </summary>
    private sealed record Entry(IMatterSession Session, JobSummaryDto Row, Func<string?>? Retry);
}
