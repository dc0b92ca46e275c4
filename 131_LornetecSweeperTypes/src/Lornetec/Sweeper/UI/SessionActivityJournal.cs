using System.Globalization;
using Lornetec.Sweeper.Types.Transport;
using log4net;

namespace Lornetec.Sweeper.UI;

/// <summary>
///   The append-only activity model behind <c>GET /api/activity</c>: records actionable
///   events for the current sweep session. It subscribes to no sweeper directly — callers
///   append records they observe.
/// </summary>
/// <remarks>
///   <para>
///     Append is thread-safe; <see cref="Snapshot"/> and <see cref="Appended"/> hand out fresh
///     clones, so nothing the caller holds can mutate the journal.
///   </para>
/// </remarks>
public sealed class SessionActivityJournal: IDisposable
{
  private static readonly ILog Log = LogManager.GetLogger(typeof(SessionActivityJournal));

  private readonly object sync = new();

  private readonly List<ActivityRecordDto> records = [];

  private long sequence;

  private bool disposed;

  /// <summary>The session id this journal backs, generated when the journal is created.</summary>
  public string SessionId { get; } = Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);

  /// <summary>Raised (on the appending thread) with a clone of each appended record.</summary>
  public event Action<ActivityRecordDto>? Appended;

  /// <summary>Appends a record, assigning SessionId, Sequence and Timestamp.</summary>
  public ActivityRecordDto Append(ActivityRecordDto draft)
  {
    ActivityRecordDto record;

    lock (this.sync)
    {
      ObjectDisposedException.ThrowIf(this.disposed, this);
      // Sequence is incremented under the lock, so numbers are unique and match list order,
      // starting at 1.
      record = Clone(draft) with { Sequence = ++this.sequence, SessionId = this.SessionId, Timestamp = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture) };
      this.records.Add(record);
    }

    // Subscribers run outside the lock, so a slow or reentrant handler cannot block other appends
    // or deadlock on sync.
    Action<ActivityRecordDto>? handler = this.Appended;

    if (handler is not null)
    {
      // Each subscriber is invoked separately, so one throwing handler is logged and the rest
      // still receive the record.
      foreach (Delegate subscriber in handler.GetInvocationList())
      {
        try
        {
          ((Action<ActivityRecordDto>) subscriber)(Clone(record));
        }
        catch (Exception exception)
        {
          Log.Warn("Activity journal subscriber failed.", exception);
        }
      }
    }

    // The caller gets its own clone too, so nothing it does can alter the stored record.
    return Clone(record);
  }

  /// <summary>A detached copy of every journalled record, oldest first.</summary>
  public ActivityListResponseDto Snapshot()
  {
    lock (this.sync)
    {
      return new ActivityListResponseDto { SessionId = this.SessionId, Records = this.records.Select(Clone).ToList() };
    }
  }

  /// <inheritdoc />
  public void Dispose()
  {
    lock (this.sync)
    {
      // Only Append checks this flag; Snapshot still works after disposal.
      this.disposed = true;
    }
  }

  /// <summary>Deep-copies a record, so a store snapshot holds no reference to a caller's mutable list.</summary>
  internal static ActivityRecordDto Clone(ActivityRecordDto source)
  {
    // Handles is copied unconditionally, so a draft with a null Handles list throws here.
    return source with
    {
      Handles = source.Handles.ToList(),
      RelatedHandles = source.RelatedHandles?.ToList(),
      Warnings = source.Warnings?.Select(w => w with { }).ToList(),
      Origin = source.Origin is null ? null : source.Origin with { }
    };
  }
}
