/*
 * Embeds a matter's documents in the background. Pending reads the session snapshot for documents
 * under folder sources, and Start records their count in the store and hands Embed to the
 * running-jobs runner with Restart as the retry action. Embed reads artefact content outside the
 * session and applies each document's batch inside session.RunAsync. The stored count is cleared
 * only after every batch succeeds, and Interrupted turns a leftover count into a failed, retryable
 * summary row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Jobs;

internal static class EmbedJob
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(EmbedJob));

    /// Runs on the matter session: collects the documents still to embed and starts an embed job
    /// for them; with no documents nothing is started.
    public static Task QueueAsync(BindEngine engine, MatterSession session) =>
        session.RunAsync(_ =>
        {
            var files = Pending(session);
            return files.Count > 0 ? Start(engine, session, files) : null;
        });

    /// Record a lease record's death for the next ensure/status (meant to be called right after
    /// Interrupt()).
    public static void Interrupted(BindEngine engine, MatterSession session)
    {
        // No row is added unless the matter has a saved location and the store still holds an
        // unembedded count for it, which Start sets and a completed Embed clears.
        if (session.Location is not { } saved || engine.Store.Unembedded(saved) is not { } pending) return;
        var jobId = engine.NextJobId();
        // The retry action rebuilds the pending list from the current snapshot rather than reusing
        // the interrupted job's list.
        engine.Retries.Offer(jobId, session, () => Restart(engine, session));
        engine.Active.Add(session, new JobSummaryDto
        {
            JobId = jobId, Kind = JobKind.Embed, State = JobState.Failed,
            Params = new Dictionary<string, object?> { ["count"] = pending },
            Progress = new JobSummaryProgressDto { Done = 0, Total = pending },
            Cancellable = false, Retryable = true, Interrupted = true,
        }, result: null); // a row, not the failure slot – the record reports "failed, retryable"
    }

    private static string Start(BindEngine engine, MatterSession session,
        IReadOnlyList<string[]> documents)
    {
        // An unsaved matter throws here, before any count is written or a job id is taken.
        var saved = session.Location ?? throw new BindQueryException("matterNotSaved");
        // The count is per document, not per hash: three documents with five hashes between them
        // store 3.
        engine.Store.SetUnembedded(saved, documents.Count);
        var jobId = engine.NextJobId();
        engine.RunningJobs.Start(session, jobId,
            BackgroundJobs.Row(jobId, JobKind.Embed,
                new Dictionary<string, object?> { ["count"] = documents.Count },
                total: documents.Count),
            ct => Embed(engine, session, jobId, saved, documents, ct),
            () => Restart(engine, session));
        return jobId;
    }

    private static string Restart(BindEngine engine, MatterSession session) =>
        Start(engine, session, Pending(session));

    private static async Task Embed(BindEngine engine, MatterSession session, string jobId,
        string path, IReadOnlyList<string[]> documents, CancellationToken ct)
    {
        var store = engine.Artefacts;
        try
        {
            foreach (var shas in documents)
            {
                // Cancellation is checked only between documents, and a cancelled job keeps its
                // stored count without a retry offer because the catch filter lets
                // OperationCanceledException pass.
                ct.ThrowIfCancellationRequested();
                // Hashes whose artefact file is absent are dropped, so a document can yield an
                // empty batch that still goes to session.Embed.
                var batch = shas.Select(sha => (sha, store.PathOf(sha))).Where(c => File.Exists(c.Item2))
                    .Select(c => (c.sha, engine.Options.ReadContent(c.Item2))).ToList();
                await session.RunAsync(_ =>
                {
                    session.Embed(batch);
                    return 0;
                }, ct).ConfigureAwait(false);
            }
            engine.Store.SetUnembedded(path, null);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Warn($"Embed job {jobId} failed", e);
            engine.Retries.Offer(jobId, session, () => Restart(engine, session));
            // Rethrowing lets the runner see the failure after the retry has been offered.
            throw;
        }
    }

    /// Embeds yet to do for documents under folder sources. Each entry holds the distinct valid
    /// sha256 values of one document's versions.
    private static List<string[]> Pending(MatterSession session)
    {
        var inSources = session.Snapshot.Rows(SnapshotEntities.Source)
            .Select(r => JsonNode.Parse(r.Json)).Where(s => MatterJson.Str(s, "kind") == "folder")
            .Select(s => MatterJson.Str(s, "id")).ToHashSet();
        return session.Snapshot.Rows(SnapshotEntities.Document)
            .Select(r => JsonNode.Parse(r.Json)).Where(d => inSources.Contains(MatterJson.Str(d, "sourceId")))
            .Select(d => MatterJson.Objects(d, "versions")
                .SelectMany(v => new[] { MatterJson.Str(v, "sha256"), MatterJson.Str(v["unlocked"], "sha256") })
                .OfType<string>().Where(Sha256Hex.IsValid).Distinct(StringComparer.Ordinal).ToArray())
            .ToList();
    }
}
