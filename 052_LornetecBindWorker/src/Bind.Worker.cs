/*
 * Rewrites a PDF according to a redaction plan and forwards page progress through a throttle.
 * RedactRewriteTask.Run requires two inputs and an outDir. It checks that the plan bytes hash to
 * the second input's hash and that the plan names the first input's hash, then has PageRedactor
 * write "<TaskId>.s3.pdf". Progress from the redactor runs inline through SyncProgress into
 * ProgressThrottle, which sends at most one report per Interval and defers the rest to a one-shot
 * timer. Any exception or unsafe page deletes the output before failing; on success Finish pushes
 * the completed figure before the throttle is disposed.
 */
using Lornetec.Bind.Pdf;
using Lornetec.Bind.Text;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.CompareRunner.Supervision;

using log4net;

namespace Lornetec.Bind.Worker;

/// <summary>
/// Passes on work progress — at most one report per <see cref="Interval"/> — and
/// makes sure the last one lands.
/// </summary>
internal sealed class ProgressThrottle : IDisposable
{
  /// <summary>A quarter of a second.</summary>
  public static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(250);

  private readonly Lock mLock = new();

  private readonly Action<int, int> mSend;

  private readonly TimeProvider mTime;

  private int mDone;
  private bool mDisposed;

  private int mLatestTotal;
  private ITimer? mPending;
  /// <summary>
  /// Starts at -1 so the first Send never matches it and is skipped as a duplicate.
  /// </summary>
  private int mSent = -1;
  private long? mSentAt;
  private int mTotal;

  public ProgressThrottle(Action<int, int> send, TimeProvider? time = null)
  {
    mSend = send;
    mTime = time ?? TimeProvider.System;
  }

  public void Dispose()
  {
    using var _ = this.mLock.EnterScope();
    this.mDisposed = true;
    this.mPending?.Dispose();
    this.mPending = null;
  }

  /// <summary>Records a report; one that goes backwards is dropped.</summary>
  public void Report(int done, int total)
  {
    // Normalises the input so that total is at least 1 and done lies in 0..total; for example,
    // (15, 10) becomes (10, 10).
    total = Math.Max(1, total);
    done = Math.Clamp(done, 0, total);
    using var _ = this.mLock.EnterScope();
    // Compares fractions by cross-multiplying in long to avoid overflow. For example, after 3/10,
    // a report of 5/20 gives 5*10=50 < 3*20=60, so 25% is dropped as backwards. mTotal of 0 means
    // nothing has been accepted yet, so the first report is never dropped.
    if (this.mDisposed
        || (this.mTotal > 0 && (long)done * this.mTotal < (long)this.mDone * total))
    {
      return;
    }

    (this.mDone, this.mTotal) = (done, total);

    // If the last send was under Interval ago, the report waits for a timer that fires after the
    // remainder; a send 100 ms ago gives a 150 ms timer. The ??= keeps a single pending timer, and
    // later reports only update mDone/mTotal, which that timer then sends.
    if (this.mSentAt is { } at && this.mTime.GetElapsedTime(at) is { } wait && wait < Interval)
    {
      this.mPending ??= this.mTime.CreateTimer(
        _ => this.FireAsync(),
        null,
        Interval - wait,
        Timeout.InfiniteTimeSpan);
      return;
    }

    this.Send();
  }

  /// <summary>After the last item: make sure the completed figure got out.</summary>
  public void Finish()
  {
    using var _ = this.mLock.EnterScope();
    if (this.mDisposed)
    {
      return;
    }

    // Forces done to equal total, so a run with no reports still sends 1/1; Send skips it if that
    // figure already went out.
    this.mTotal = Math.Max(1, this.mTotal);
    this.mDone = this.mTotal;
    this.Send();
  }

  private void FireAsync()
  {
    using var _ = this.mLock.EnterScope();
    // Clears the fired timer so that the next throttled report schedules a new one.
    this.mPending?.Dispose();
    this.mPending = null;
    if (!this.mDisposed)
    {
      this.Send();
    }
  }

  private void Send()
  {
    // Runs under the caller's lock and suppresses a report identical to the last one sent.
    if (this.mDone == this.mSent && this.mTotal == this.mLatestTotal)
    {
      return;
    }

    (this.mSent, this.mLatestTotal) = (this.mDone, this.mTotal);
    this.mSentAt = this.mTime.GetTimestamp();
    this.mSend(this.mDone, this.mTotal);
  }
}

/// <summary>Runs the progress continuation inline instead of on the thread pool.</summary>
internal sealed class SyncProgress<T>(Action<T> report) : IProgress<T>
{
  public void Report(T value)
  {
    report(value);
  }
}

/// <summary>
/// Applies a verified redaction plan to a PDF and writes the redacted copy to the
/// output folder; refuses the task when any page could not be redacted safely.
/// </summary>
internal static class RedactRewriteTask
{
  private static readonly ILog mLog = LogManager.GetLogger(typeof(RedactRewriteTask));

  public static TaskEvent.Completed Run(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
  {
    if (spec.Inputs.Length != 2)
    {
      throw new TaskFailure("internal", "redact.rewrite needs S2 and plan inputs");
    }

    if (!spec.Options.TryGetValue("outDir", out var outDir))
    {
      throw new TaskFailure("internal", "redact.rewrite needs an outDir");
    }

    Directory.CreateDirectory(outDir);
    var planBytes = StoredFile.ReadAllBytes(spec.Inputs[1].Path);
    // The plan must be exactly the bytes named by its input hash.
    if (Sha256Hex.Of(planBytes) != spec.Inputs[1].Hash)
    {
      throw new TaskFailure("internal", "the plan's bytes don't hash to the plan hash");
    }

    var plan = VerifyJson.Read<RedactionPlan>(new MemoryStream(planBytes, false));
    // Rejects a plan built for a different source PDF.
    if (plan.InputHash != spec.Inputs[0].Hash)
    {
      throw new TaskFailure("internal", "the plan was made for another input");
    }

    var outPath = Path.Combine(outDir, spec.TaskId + ".s3.pdf");
    var throttle = new ProgressThrottle(progress);
    try
    {
      var progressSink = new SyncProgress<(int Done, int Total)>(
        p => throttle.Report(p.Done, p.Total));
      RewriteReport report;
      try
      {
        using var work = new WorkFolder(outDir);
        using var source = StoredFile.OpenRead(spec.Inputs[0].Path);
        using var destination = File.Create(outPath);
        report = new PageRedactor(PageRedactor.DefaultSteps, work.Path)
          .Rewrite(source, plan, destination, progressSink, ct);
      }
      catch (NotImplementedException e)
      {
        // The redactor doesn't support something in this PDF.
        File.Delete(outPath);
        // The redactor signals unsupported PDF content this way, and it is reported as
        // "unsupported" rather than "internal".
        throw new TaskFailure("unsupported", e.Message);
      }
      catch (Exception)
      {
        File.Delete(outPath);
        throw;
      }

      // Any unsafe page refuses the whole task and discards the written copy.
      if (report.Unsafe)
      {
        File.Delete(outPath);
        var debris = report.Pages.OfType<PageOutcome.Unsafe>().ToList();
        // Groups refusals by reason for the log, e.g. one reason on pages 2 and 5 logs as
        // "<reason> on pages 2 5".
        mLog.Warn(
          $"redact.rewrite {spec.TaskId} refused: "
          + $"{string.Join(", ", debris.GroupBy(p => p.Reason).Select(g => g.Key + " on pages " + string.Join(' ', g.Select(p => p.Page))))}; "
          + PdfFacts.Of(StoredFile.ReadAllBytes(spec.Inputs[0].Path)));

        throw new TaskFailure(
          "redactUnsafe",
          string.Join("; ", debris.Select(p => $"page {p.Page}: {p.Reason}")),
          [.. debris.Select(p => p.Page)],
          [.. debris.Select(p => new PageRefusal(p.Page, p.Reason))]);
      }

      throttle.Finish();
      return new TaskEvent.Completed(spec.TaskId, [TaskOutput.Of(outPath)], []);
    }
    finally
    {
      // Disposing cancels any pending timer, so no report is sent after Run returns.
      throttle.Dispose();
    }
  }
}
