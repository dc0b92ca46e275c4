using System.Globalization;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// Runs pii.scan on the worker. The server never reads the trained weights - a model directory plus 
/// its two digests go in, the spans come out. The result is cached under a key of the scanned text, 
/// both digests and the component versions, so a different model never answers from another 
/// model's result.
/// </summary>
public sealed class WorkerPiiScanner(string root, TaskRunner run, PiiModel model, string components) : IPiiScanner {
    static readonly ILog Log = LogManager.GetLogger(typeof(WorkerPiiScanner));

    readonly ArtefactStore Cache = new(root);

    public async Task<IReadOnlyList<PiiSpan>> ScanAsync(DocumentVersionRef version, IReadOnlyList<PageText> pages,
        CancellationToken ct, PriorityClass priority = PriorityClass.P1) {
        try {
            return await WithoutImages(version, pages, priority, ct)
                .ConfigureAwait(false);
        } catch (Exception e) when (e is not OperationCanceledException and not PiiScanException) {
            var crashed = e is GenerateException { ErrorKey: JobErrorKey.WorkerCrashed };
            throw new PiiScanException(
                crashed ? "workerCrashed" : "internal",
                $"pii.scan on {version}: {e.Message}", e);
        }
    }

    async Task<IReadOnlyList<PiiSpan>> WithoutImages(DocumentVersionRef version, IReadOnlyList<PageText> pages,
        PriorityClass priority, CancellationToken ct) {
        // The detector reads flow. An image-only page has no words and would find nothing, so it is
        // stripped, and a document where no page reads does not need the model at all.
        var readable = new List<PageText>();
        readable.AddRange(pages.Where(NaturalText.Reads));
        pages = readable;
        // With nothing readable, there is no cache entry and no worker call.
        if (pages.Count == 0) {
            return [];
        }

        using var input = new MemoryStream();

        new DocumentTextJson().Write(new DocumentText("", "", pages, []), input);
        var inputHash = Cache.Put(input.ToArray());
        // A change in the text, either digest, the fixed tags or components gives a new key, so no
        // other model's or build's result answers.
        var key = ArtefactStore.Key([
            "p", inputHash, model.ModelSha256, model.VocabSha256,
            1.ToString(CultureInfo.InvariantCulture), "w254-o32-v3", components,
        ]);

        var have = Cache.Find(key);
        // A cached result is rechecked like a fresh one; if that fails, its file is dropped and
        // the pages are rescanned instead of failing the call.
        if (have is not null) {
            try {
                return Load(have, inputHash).Spans;
            } catch (Exception e) when (e is not OperationCanceledException) {
                Log.Warn($"pii.scan on {version}: cached P {have} unreadable, rescanning\n{FailureCause.Of(e)}");
                File.Delete(Cache.PathOf(have));
            }
        }

        // A fresh folder per scan, removed in finally whatever the outcome, so concurrent scans of
        // one text never share it.
        var outDir = Path.Combine(root, "tmp", $"pii-{Guid.NewGuid():N}");
        try {
            // The budget is 30 s plus a second per readable page: 10 readable pages give 40 s.
            var task = TaskSpec.Of(
                $"pii-{inputHash[..12]}-{Guid.NewGuid():N}",
                "pii.scan",
                TimeSpan.FromSeconds(30 + pages.Count),
                new Dictionary<string, string>
                {
                    ["outDir"] = outDir,
                    ["modelDir"] = model.Directory,
                    ["modelSha256"] = model.ModelSha256,
                    ["vocabSha256"] = model.VocabSha256,
                    ["threads"] = model.Threads.ToString(CultureInfo.InvariantCulture),
                },
                [new TaskInput(inputHash, Cache.PathOf(inputHash))]);

            var ended = await run(DispatchRequest.PiiScan(task, priority), ct)
                .ConfigureAwait(false);
            string pathWritten;

            switch (ended) {
                // Exactly one output is accepted; any other count falls to the default branch as
                // internal.
                case TaskEvent.Completed { Outputs.Length: 1 } c: pathWritten = Cache.Adopt(c.Outputs[0]); break;

                case TaskEvent.Failed { ErrorKey: "cancelled" }: throw new OperationCanceledException();
                case TaskEvent.Failed f: throw new PiiScanException(f.ErrorKey, $"pii.scan on {version}: {f}");

                default: throw new PiiScanException("internal", $"pii.scan on {version} ended {ended}");
            }

            // Checked before it is remembered, so a result scanned from other text is never filed
            // under this key.
            var result = Load(pathWritten, inputHash);
            Cache.Remember(key, pathWritten);

            return result.Spans;
        } finally {
            EngineScratch.Remove(outDir);
        }
    }

    /// <summary>Reads a scan result, refused when it was scanned from any text but <paramref name="expectedInput"/>.</summary>
    PiiScanResult Load(string path, string expectedInput) {
        using var s = Cache.OpenRead(path);

        var result = PiiScanJson.Read(s);
        if (result.TextHash != expectedInput)
            throw new PiiScanException(
                "internal", $"P {path} was scanned from {result.TextHash}, not {expectedInput}");

        return result;
    }
}
