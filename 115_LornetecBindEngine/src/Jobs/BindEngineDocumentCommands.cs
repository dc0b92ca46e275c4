/*
 * Handles the document.unlock request, and holds two helpers used around worker tasks. The unlock
 * handler reads the requested version's hash, format and title from the open matter inside the
 * session, then passes the stored file and password to the worker's preparation stage outside it.
 * It then re-enters the session to check that the version still has that hash before recording the
 * unlocked text. Progress is reported as a one-step job, raised through the request context and
 * ended on the engine's active-job list. Template resolution stores a front-matter template under
 * its hash and points the request at the stored path, and the outcome helpers turn worker error
 * keys into job error keys and failure reasons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;
using JsonObject = System.Text.Json.Nodes.JsonObject;

namespace Lornetec.Bind.Engine.Jobs;

/// Unlocks a password-protected document version through the worker's preparation stage and records the
/// unlocked text on the open matter, reported as a one-step background job.
internal static class UnlockHandlers
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(UnlockHandlers));

    /// Registers <c>document.unlock</c>. The version must be in the matter and its file in the store, or the
    /// request is answered with <c>notFound</c>.
    public static void Register(BindEngine engine, Func<IMatterSession, OperationEngine> ops)
    {
        engine.Router.Handle<DocumentUnlockRequest, UnlockResultDto>(
            "document.unlock",
            async (r, context, ct) =>
        {
            // A request made with no open matter fails with matterNotOpen before anything is read.
            var session = engine.Sessions.Current ?? throw new BindQueryException("matterNotOpen");
            // This first session pass only reads. It yields null when the document, the version, a
            // well-formed hash or the stored file is missing, and that null becomes notFound;
            // format falls back to pdf and title to empty.
            var sourceSha = await session.RunAsync(_ =>
            {
                var doc = MatterJson.Doc(ops(session).Snapshot, r.DocumentId);
                var v = doc is null ? null : MatterJson.Objects(doc, "versions").FirstOrDefault(x => MatterJson.Int(x, "version") == r.SourceVersion);
                var sha = v is null ? null : MatterJson.Str(v, "sha256");
                if (sha is null || !Sha256Hex.IsValid(sha) || !File.Exists(new ArtefactStore(engine.Options.StoreRoot).PathOf(sha)))
                    return ((string Sha256, string Format, string Title)?)null;
                return (sha, MatterJson.Str(v!, "format") ?? "pdf", MatterJson.Str(doc!, "title") ?? "");
            }, ct).ConfigureAwait(false) ?? throw new BindQueryException("notFound");
            var format = sourceSha.Format;
            var title = sourceSha.Title;

            var prepare = engine.Options.Generate;
            // Preparation comes from awaiting the Generate task. A missing Generate option and a
            // null Preparation both answer workerUnavailable, and both happen before any job id is
            // taken.
            var preparation = prepare is null ? null : (await prepare.WaitAsync(ct).ConfigureAwait(false)).Preparation;
            if (preparation is null) throw new BindQueryException("workerUnavailable");
            var jobId = engine.NextJobId();
            // The row carries the document title and a step count of 1, and it is handed to
            // Active.Ended whichever way the job finishes.
            var row = BackgroundJobs.Row(jobId, JobKind.ValidateDocument, new() { ["document"] = title }, 1, null, r.DocumentId);
            string? text;
            try
            {
                text = await preparation.UnlockAsync(sourceSha.Sha256, format, r.Password, ct).ConfigureAwait(false);
            }
            catch (PreparationException failure)
            {
                // A preparation failure is raised as job.failed with Retryable false. The request
                // itself still answers ok with the job id, so the caller learns of the failure
                // only through the event.
                var key = TaskOutcomes.JobKeyOf(failure.ErrorKey);
                JobFailures.Log(Log, $"unlock {jobId} ({r.DocumentId} v{r.SourceVersion})", key, failure);
                var failed = new JobFailedDto
                {
                    JobId = jobId, ErrorKey = key, DocumentId = r.DocumentId,
                    Step = PreparationStep.Stage, Retryable = false,
                };
                context.Raise("job.failed", failed);
                engine.Active.Ended(session, row, failed);
                return new UnlockResultOkDto { JobId = jobId };
            }

            // A null text gives a not-ok result without raising any job event or ending the row.
            if (text is null) return new UnlockResultNotOkDto();
            // The matter can change while the worker runs, so this second pass checks again that
            // the same version still carries the same hash before recording. If it doesn't, the
            // request answers notFound.
            await session.RunAsync(_ =>
            {
                var engineOps = ops(session);
                var doc = MatterJson.Doc(engineOps.Snapshot, r.DocumentId);
                if (doc is null || !MatterJson.Objects(doc, "versions").Any(x =>
                        MatterJson.Int(x, "version") == r.SourceVersion && MatterJson.Str(x, "sha256") == sourceSha.Sha256))
                    throw new BindQueryException("notFound");
                engineOps.RecordUnlock(r.DocumentId, sourceSha.Sha256, text);
                return 0;
            }, ct).ConfigureAwait(false);
            // Completion carries an empty result map.
            var completed = new JobCompletedDto { JobId = jobId, Result = new Dictionary<string, object?>() };
            context.Raise("job.completed", completed);
            engine.Active.Ended(session, row, completed);
            return new UnlockResultOkDto { JobId = jobId };
        });
    }
}

/// <summary>
/// Resolves the template named in a request's front matter to a file in the artefact store.
/// </summary>
internal static class TemplateCopies
{
    /// Brings the template into the store when it isn't there yet and points the request at it. What the
    /// content store already holds wins; the firm library is asked only when the store has nothing under
    /// that hash, and a template found in neither is an error.
    public static async Task<(AssemblyRequest Request, TaskInput? Input)> ResolveAsync(
        AssemblyRequest request, GenerateOptions options, CancellationToken ct)
    {
        var fm = request.FrontMatter;
        var template = fm?.Template;
        // A request with no front matter or no template passes through unchanged, with no task
        // input.
        if (template is null) return (request, null);
        var sha = template.Sha256;
        if (!Sha256Hex.IsValid(sha))
            throw new GenerateException(JobErrorKey.InvalidValue, $"word template '{sha}' isn't named by a SHA-256") { Step = default };

        var store = new ArtefactStore(options.Root);
        var memo = ArtefactStore.Key("template", sha);
        // The lookup order is the memo key left by an earlier library fetch, then a blob stored
        // under the template hash itself.
        var stored = store.Find(memo)
                     ?? (File.Exists(store.PathOf(sha)) ? sha : null);
        // Bytes from the library are put into the store, and the memo key is pointed at the hash
        // that Put returns, so later calls find that first.
        if (stored is null && options.Templates is { } lookup)
        {
            var bytes = await lookup(sha, request.Paper, ct).ConfigureAwait(false);
            if (bytes is not null)
            {
                stored = store.Put(bytes);
                store.Remember(memo, stored);
            }
        }
        if (stored is null)
            throw new GenerateException(JobErrorKey.InvalidValue, $"word template {sha} is in neither the content store nor the firm library") { Step = default };

        // The returned request is a copy with the template's Path set, and the TaskInput pairs the
        // stored hash with that same path.
        var path = store.PathOf(stored);
        return (request with { FrontMatter = fm! with { Template = template with { Path = path } } },
                new TaskInput(stored, path));
    }
}

/// How a worker task's own outcome becomes a job's: which error a failed task reports, and which reason a
/// failed preparation carries.
internal static class TaskOutcomes
{
    /// <summary>
    /// Matching ignores case. Any key that names no JobErrorKey member becomes Unknown.
    /// </summary>
    public static JobErrorKey JobKeyOf(string taskKey)
        => Enum.TryParse<JobErrorKey>(taskKey, true, out var key) ? key : JobErrorKey.Unknown;

    /// <summary>
    /// Unlike JobKeyOf, an unrecognised key gives null here rather than a fallback value.
    /// </summary>
    public static PrepareFailureReason? ReasonOf(string taskKey)
        => Enum.TryParse<PrepareFailureReason>(taskKey, true, out var reason) ? reason : null;
}
