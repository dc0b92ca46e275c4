using Lornetec.Bind.Pii;
using Lornetec.Bind.Text;
using Lornetec.Bind.Worker.Contracts;
using System.Text.Json;

namespace Lornetec.Bind.Worker;

// pii.scan (1.13). The token classifier runs in this worker; the supervisor owns the timeout.
//
// Inputs[0] must be a T: the scan runs T's own text items only; OCR-persisted text is an input,
// not something the scan produces.
//
// tool.options:
//   outDir     where the result goes
//   modelDir   the Model Pack layout
//   modelSha256, vocabSha256
//   threads    intra-op threads, default 1
internal static class PiiScanTask
{
    public static TaskEvent.Completed Run(TaskSpec spec, PiiSessionPool sessions, Action<int, int> progress, CancellationToken ct)
    {
        if (spec.Inputs.Length == 0)
        {
            throw new TaskFailure("internal", "pii.scan needs a T input");
        }
        if (!spec.Options.TryGetValue("outDir", out string? outDir))
        {
            throw new TaskFailure("internal", "pii.scan needs an outDir");
        }
        // All three are required. threads alone is optional and defaults to 1.
        if (!spec.Options.TryGetValue("modelDir", out string? dir)
            || !spec.Options.TryGetValue("modelSha256", out string? sha)
            || !spec.Options.TryGetValue("vocabSha256", out string? vocabSha))
        {
            throw new TaskFailure("internal", "pii.scan needs a modelDir, modelSha256 and vocabSha256");
        }
        var model = new PiiModelSpec(dir, sha, vocabSha, FakeOptions.Number(spec, "threads", 1));
        var input = spec.Inputs[0];
        // T is read before a session is rented, so an unreadable T fails as corrupt without
        // touching the pool.
        DocumentText document = ReadTextFile(input.Path);
        PiiScanResult result;
        try
        {
            // The session goes back to the pool when this block ends, before the result is
            // written.
            using var session = sessions.Rent(model);
            result = PiiScan.Run(document, input.Hash, session, progress, ct);
        }
        catch (PiiModelUnavailableException ex)
        {
            throw new TaskFailure("modelUnavailable", ex.Message);
        }
        // This runs only after a successful scan, so a failed scan never creates outDir.
        Directory.CreateDirectory(outDir);
        string file = Path.Combine(outDir, spec.TaskId + ".pii.json");
        using (var stream = File.Create(file))
        {
            PiiScanJson.Write(result, stream);
        }
        return new TaskEvent.Completed(spec.TaskId, [TaskOutput.Of(file)], []);
    }

    private static DocumentText ReadTextFile(string path)
    {
        try
        {
            using var stream = StoredFile.OpenRead(path);
            return new DocumentTextJson().Read(stream);
        }
        catch (Exception ex) when (ex is InvalidDataException or JsonException)
        {
            throw new TaskFailure("corrupt", "T unreadable: " + ex.Message);
        }
    }
}
