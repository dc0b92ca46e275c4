using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>How a generation is launched and reported.</summary>
internal static partial class GenerateHandlers
{
	static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(GenerateHandlers));

	/// <summary>
	/// How long <see cref="Started"/> waits for the workers to start before failing the job.
	/// </summary>
	internal static TimeSpan StartTimeout { get; set; } = TimeSpan.FromMinutes(2);

	public static void Register(BindEngine engine, Func<IMatterSession, IUndoQuery> undo)
	{
		engine.Router.HandleInMatter<GeneratePreviewRequest, GeneratePreviewResponse>("generate.preview",
			(s, r, _, _) => new GeneratePreviewResponse { JobId = StartGeneration(engine, s, undo, r.BundleId) });
	}

	/// <summary>
	/// A generation's numbered view: the bundle rendered renumbered under the session's lock, and the generation's
	/// inputs prepared from it.
	/// </summary>
	internal static Func<MeasuredFrontMatter, Task<GenerateInputs>> Renumber(BindEngine engine,
		IMatterSession s, Func<IMatterSession, IUndoQuery> undo, GenerateOptions options, string bundleId,
		string? audienceId = null)
	{
		return measured => s.RunAsync(
			ct =>
			{
				var view = ViewHandlers.Read(s, undo, out _).Renumbered(bundleId, measured);
				// With no audience given, the bundle's own audience is used.
				return GenerateJob.Prepare(view, options, bundleId, audienceId ?? view.Bundle(bundleId).AudienceId, Validation(engine));
			});
	}

	/// <summary>
	/// Plans the generation once every item of the bundle is prepared: while some are pending, reports the
	/// preparation's progress and waits for the next change.
	/// </summary>
	private static async Task<GenerateInputs> AwaitPrepared(BindEngine engine, IMatterSession s,
		Func<IMatterSession, IUndoQuery> undo, string bundleId, string jobId,
		Func<ViewMatter, GenerateInputs> plan, CancellationToken ct)
	{
		while (true)
		{
			// Take the change signal before reading, so a preparation that finishes between the
			// read and the wait still wakes this loop instead of being missed.
			Task changed = engine.Prepared.Changed;
			(GenerateInputs? inputs, int pending, int total) = await s.RunAsync<(GenerateInputs?, int, int)>(
				token =>
				{
					ViewMatter view = ViewHandlers.Read(s, undo, out _);
					(int pending, int total) progress = GenerateJob.Preparing(view, bundleId, engine.Prepared.Of);
					// The plan is built in the same run as the count, so it sees exactly the view
					// in which nothing was pending.
					return (progress.pending == 0 ? plan(view) : null, progress.pending, progress.total);
				}, ct).ConfigureAwait(false);
			if (pending == 0)
				return inputs!;

			// Done counts the prepared items: with 10 in total and 3 pending this reports 7 of 10.
			engine.Changes.Progress(new JobProgressDto
			{
				JobId = jobId, Phase = "prepare", Done = total - pending, Total = total
			});
			await changed.WaitAsync(ct).ConfigureAwait(false);
		}
	}

	/// <summary>How the Host's view validates — <see cref="GenerateJob.Prepare"/>'s check of the front matter.</summary>
	internal static ValidationInputs Validation(BindEngine engine) => new()
	{
		PreparationOf = engine.Prepared.Of,
		PageLimit = engine.Options.PageLimit,
		Patterns = engine.Settings.FindPatterns(),
		NoteOf = engine.Settings.LibraryNotes(),
		AllowUpdateInMatter = engine.Settings.AllowUpdateInMatter
	};

	/// <summary>
	/// The workers' start, bounded by <see cref="StartTimeout"/>: a timeout or a start failure fails the job.
	/// </summary>
	internal static async Task<GenerateOptions> Started(Task<GenerateOptions> generate, CancellationToken ct = default)
	{
		try
		{
			// On timeout only the wait ends; the generate task itself is not stopped by WaitAsync.
			return await generate.WaitAsync(StartTimeout, ct).ConfigureAwait(false);
		}
		catch (TimeoutException)
		{
			throw new GenerateException(JobErrorKey.WorkersStartTimeout, "the workers didn't start in time");
		}
		catch (Exception e) when (e is not GenerateException && !ct.IsCancellationRequested)
		{
			throw new GenerateException(JobErrorKey.WorkersStartFailed, "the workers failed to start: " + e.GetType().Name);
		}
	}

	/// <summary>
	/// Runs a started generation to its end and reports its outcome as the job's: the record kept and
	/// <c>job.completed</c> pushed, or <c>job.failed</c> with its error key. A retryable failure is offered again.
	/// </summary>
	private static async Task RunAndFinish(BindEngine engine, IMatterSession session, string bundleId, string jobId,
		string started, Func<CancellationToken, Task<GenerateOutcome>> run, Func<string> retry, CancellationToken ct)
	{
		object result;
		string verb;
		try
		{
			GenerateOutcome outcome = await run(ct).ConfigureAwait(false);
			// A record is kept only for a MatterSession; other sessions still report completion
			// without one.
			if (session is MatterSession matter)
				await matter.RunAsync(_ =>
				{
					GenerateRecords.Keep(matter, new GenerateRecord(bundleId, started,
						MatterJson.IsoNow(engine.Clock.UtcNow), outcome.AppliedSet, outcome.Result, outcome.FrontMatter));
					return true;
				}).ConfigureAwait(false);
			result = new JobCompletedDto
			{
				JobId = jobId, Result = outcome.Result
			};
			verb = "job.completed";
		}
		catch (GenerateException err)
		{
			JobFailures.Log(Log, "generate " + jobId, err.ErrorKey, err);
			// The retry is offered before the failure is pushed.
			if (err.Retryable) engine.Retries.Offer(jobId, session, retry);
			result = err.Failed(jobId, err.Retryable);
			verb = "job.failed";
		}
		catch (OperationCanceledException)
		{
			Log.Info("generate " + jobId + " cancelled");
			// Rethrown, so a cancelled job pushes no finish message.
			throw;
		}
		catch (Exception ex)
		{
			JobFailures.Log(Log, "generate " + jobId, JobErrorKey.Unexpected, ex);
			result = new JobFailedDto
			{
				JobId = jobId, ErrorKey = JobErrorKey.Unexpected, Retryable = false
			};
			verb = "job.failed";
		}
		// Every outcome except cancellation ends in exactly one finish push.
		await engine.Changes.FinishAsync<object>(verb, jobId, result).ConfigureAwait(false);
	}
}
