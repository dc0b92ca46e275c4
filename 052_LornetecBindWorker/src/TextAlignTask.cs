using Lornetec.Bind.Text;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Worker;

// Aligns two versions' page texts (the text.extract outputs, inputs[0] old and inputs[1] new) and
// writes the alignment; the inputs' hashes name the texts inside it.
internal static class TextAlignTask
{
    public static TaskEvent.Completed Run(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        if (spec.Inputs.Length != 2) throw new TaskFailure("internal", "text.align needs the old and new texts");
        if (!spec.Options.TryGetValue("outDir", out string? outDir))
            throw new TaskFailure("internal", "text.align needs an outDir");

        Directory.CreateDirectory(outDir);
        using var report = new ProgressThrottle(progress);
        DocumentText oldText, newText;
        using (var stream = StoredFile.OpenRead(spec.Inputs[0].Path)) oldText = new DocumentTextJson().Read(stream);
        using (var stream = StoredFile.OpenRead(spec.Inputs[1].Path)) newText = new DocumentTextJson().Read(stream);

        var alignment = TextAligner.Align(oldText, newText, spec.Inputs[0].Hash, spec.Inputs[1].Hash, ct: ct);

        string file = Path.Combine(outDir, $"{spec.TaskId}.alignment.json");
        using (var stream = File.Create(file))
        {
            TextAlignmentJson.Write(alignment, stream);
        }

        // Final progress only once the alignment file is closed.
        report.Finish();
        return new TaskEvent.Completed(spec.TaskId, [TaskOutput.Of(file)], []);
    }
}
