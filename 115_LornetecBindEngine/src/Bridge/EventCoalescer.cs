using System.Threading;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Time;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Bridge;

/// <summary>
/// Folds the per‑operation event flood into one framed notification per window, so a burst of
/// changes, progress reports and preparations reaches the agent as one frame instead of a call
/// of its own per event.
/// </summary>
/// <remarks>
/// <para>
/// Events are held per area, and the last one per area wins; matter and people changes are merged
/// with what is already held for their area instead of replacing it.
/// </para>
/// <para>
/// The window opens with the first event held and is not extended by later ones: it is flushed
/// <see cref="Frame"/> after that first event. Held events belong to the current matter session;
/// when the session changes they are dropped.
/// </para>
/// </remarks>
public sealed class EventCoalescer
{
    /// <summary>
    /// How long a window stays open, counted from the first event held in it.
    /// </summary>
    public static readonly TimeSpan Frame = TimeSpan.FromMilliseconds( 250 );
    private static readonly ILog log = LogManager.GetLogger( typeof( EventCoalescer ) );

    private BindBridgeRouter router;
    private IMatterSessionResolver sessions;
    private IScheduler scheduler;

    private readonly System.Threading.Lock gate = new();
    private readonly OrderedDictionary<string, (string Method, object? Payload)> held = new();
    private readonly HashSet<string> finished = [];
    private ActiveJobs? jobs;
    private IDisposable? flush;
    private long window;
    private long generations;
    private IMatterSession? bound;

    /// <summary>Creates the coalescer over the router it sends through, the resolver of the
    /// current matter session, and the scheduler the flush is armed on.</summary>
    public EventCoalescer( BindBridgeRouter router, IMatterSessionResolver sessions, IScheduler scheduler )
    {
        this.router = router;
        this.sessions = sessions;
        this.scheduler = scheduler;
    }

    /// <summary>The session's running jobs, told of the events that pass through here.</summary>
    internal ActiveJobs? Jobs { get => jobs; set => jobs = value; }

    // ----- the emitters ------------------------------------------------------------------------

    /// <summary>Announces a request's effects.</summary>
    public void Announce( MatterChangedDto changed )
    {
        Held( "matter", "matter.changed", changed, held => MatterChanges.Merge( (MatterChangedDto)held!, changed ) );
        // The job list hears of a preparation as soon as it is announced, not when the frame is
        // flushed.
        if( changed.Kinds.Contains( MatterChangeKind.Prepared ) )
        {
            jobs?.PreparationChanged();
        }
    }

    /// <summary>Reports a running job; its finish goes out through <see cref="FinishAsync{T}"/>.</summary>
    public void Progress( JobProgressDto progress )
    {
        Held( Area( progress.JobId ), "job.progress", progress );
        jobs?.Progress( progress );
    }

    /// <summary>Tells the agent a document's pages reached the store, tagged with the revision the
    /// prepare consumed.</summary>
    public void Prepared( PrepareChangedEvent prepared )
    {
        // Keyed by document and source revision, so two revisions of one document are both sent,
        // while a repeat of the same revision replaces the earlier one.
        Held( $"prepare:{prepared.DocumentId}@{prepared.SourceVersion}", "prepare.changed", prepared );
        jobs?.PreparationChanged();
    }

    /// <summary>Tells the agent which thumbnails changed — sent at once, not framed.</summary>
    public void Thumbnails( ThumbnailsChangedEvent changed )
    {
        Task sending;
        try
        {
            // Not held and not under the gate, so a thumbnail notice may reach the agent before a
            // frame recorded earlier. A disposed router drops the notice without logging.
            sending = router.RaiseAsync( "thumbnails.changed", changed, CancellationToken.None );
        }
        catch( ObjectDisposedException )
        {
            return;
        }
        _ = sending.ContinueWith(
            t => log.Warn( "thumbnails.changed not sent\n" + FailureCause.Of( t.Exception ) ),
            CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default );
    }

    /// <summary>Announces a batch of person‑list edits.</summary>
    public void People( PeopleChangedDto changed )
    {
        Held( "people", "people.changed", changed, held =>
        {
            PeopleChangedDto earlier = (PeopleChangedDto)held!;
            // Revision comes from the later batch. Added and Removed are deduplicated by ordinal
            // comparison and Merged is not; for example, Added a,b then b,c gives a,b,c.
            PeopleChangedDto merged = new()
            {
                Revision = changed.Revision,
                Added = [.. earlier.Added.Concat( changed.Added ).Distinct( StringComparer.Ordinal )],
                Removed = [.. earlier.Removed.Concat( changed.Removed ).Distinct( StringComparer.Ordinal )],
                Merged = [.. earlier.Merged, .. changed.Merged],
            };
            return merged;
        } );
    }

    /// <summary>Sends a job's finishing event at once rather than waiting out the frame.
    /// <para>
    /// Whatever is still held for that job is dropped, and the job's area is marked finished so
    /// that later events for it are not sent.
    /// </para></summary>
    public Task FinishAsync<T>( string name, string jobId, T payload )
    {
        // Read before taking the gate, as in Held; only the comparison with the bound session
        // happens under it.
        IMatterSession? source = sessions.Current;
        Task sending;
        lock( gate )
        {
            ClearForMatter( source );
            // The window stays open after this. If this job's progress was all it held, the flush
            // finds an empty frame and sends nothing.
            held.Remove( Area( jobId ) );
            // The mark lasts until the session changes or Clear runs, so every job finished within
            // a session keeps an entry here.
            _ = finished.Add( Area( jobId ) );
            // Raised under the gate so the finish cannot overtake a frame flushed before it.
            sending = router.RaiseAsync( name, payload, CancellationToken.None );
        }
        jobs?.Finished( payload );
        return sending;
    }

    /// <summary>
    /// Drops everything held without sending it and cancels the pending flush.
    /// </summary>
    public void Clear()
    {
        lock( gate )
        {
            // A flush callback already running finds window reset and returns without sending.
            flush?.Dispose();
            flush = null;
            held.Clear();
            finished.Clear();
            window = 0;
            bound = null;
        }
    }

    /// <summary>What is held and which areas are finished, for tests to assert on.</summary>
    internal (List<(string Area, string Method, object? Payload)> Frame, List<string> Finished) Holding()
    {
        lock( gate )
        {
            // Sorted for stable assertions; this is not the order a frame is sent in.
            return (
                held.OrderBy( h => h.Key, StringComparer.Ordinal )
                    .Select( h => (h.Key, h.Value.Method, h.Value.Payload) )
                    .ToList(),
                finished.Order( StringComparer.Ordinal ).ToList() );
        }
    }

    /// <summary>Whether a window is open, awaiting its flush.</summary>
    internal bool FrameOpen { get { lock( gate ) return window != 0; } }

    private static string Area( string jobId ) => "job:" + jobId;

    /// <summary>
    /// Resets what is held and what is marked finished if the matter session changed since last
    /// noted: those belonged to the previous session.
    /// </summary>
    private void ClearForMatter( IMatterSession? current )
    {
        if( !ReferenceEquals( bound, current ) )
        {
            held.Clear();
            finished.Clear();
            bound = current;
        }
    }

    /// <summary>Merges one event into whatever is already held for its area — last one per area
    /// wins, unless a merge is given.</summary>
    private void Held( string area, string method, object? payload, Func<object?, object>? merge = null )
    {
        IMatterSession? source = sessions.Current;
        IDisposable? scheduled;
        long mine;
        lock( gate )
        {
            ClearForMatter( source );
            if( finished.Contains( area ) )
            {
                // The area's job already finished; nothing more is sent about it.
                return;
            }

            // Setting an existing key keeps its place in the ordered dictionary, so a frame lists
            // areas in the order each was first held, not last updated. The merge runs only when
            // the area already holds something; otherwise the payload is stored as is.
            held[area] = (method, merge != null && held.TryGetValue( area, out (string Method, object? Payload) h ) ? merge( h.Payload ) : payload);
            if( window != 0 )
            {
                return;
            }
            // Opened by the first event of the window and not extended by later ones.
            mine = window = ++generations;
        }

        scheduled = scheduler.Schedule( Frame, () => Flush( mine ) );

        // Scheduled outside the gate: if the window was cleared or replaced meanwhile, the handle
        // is disposed rather than stored.
        lock( gate )
        {
            if( window == mine )
            {
                flush = scheduled;
            }
            else
            {
                scheduled.Dispose();
            }
        }
    }

    private void Flush( long mine )
    {
        Task? sending;

        lock( gate )
        {
            if( window != mine )
            {
                return; // Cleared, or a later window already took over
            }

            List<(string Method, object? Payload)> frame = held.Values.ToList();
            held.Clear();
            flush = null;
            window = 0;

            // A frame recorded under an earlier session is dropped here. Since held and window are
            // already reset, the next event opens a fresh window.
            if( frame.Count == 0 || !ReferenceEquals( bound, sessions.Current ) )
            {
                return;
            }

            // Sent under the gate like every other emit, so frames go out in the order the
            // events were recorded in.
            try
            {
                sending = router.RaiseAsync( frame, CancellationToken.None );
            }
            catch( ObjectDisposedException e )
            {
                // The frame's matter was closed before the send; the events are dropped.
                log.Warn( $"{frame.Count} framed events dropped, their matter closed\n{FailureCause.Of( e )}" );
                return;
            }
        }

        _ = sending.ContinueWith(
            t => log.Error( "framed events failed\n" + FailureCause.Of( t.Exception ) ),
            CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default );
    }
}
