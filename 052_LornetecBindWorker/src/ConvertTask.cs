using Lornetec.Bind.Conversion;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Worker;

// The format conversions; Converter.Run holds the shared body. inputs[0] is the source and
// options.format the target format.
internal static class ConvertTask
{
    public static TaskEvent.Completed Run(
        TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        if (spec.Inputs.Length == 0) throw new TaskFailure("internal", $"{spec.Kind} needs an input");
        if (!spec.Options.TryGetValue("outDir", out string? outDir))
            throw new TaskFailure("internal", $"{spec.Kind} needs an outDir");
        if (!spec.Options.TryGetValue("format", out string? format))
            throw new TaskFailure("internal", $"{spec.Kind} needs a format");

        Directory.CreateDirectory(outDir);

        // The converters' intermediates are this task's own and go when the task returns,
        // fault or not.
        using var work = new WorkFolder(outDir);
        using var report = new ProgressThrottle(progress);

        ConvertResult result;
        try
        {
            // The format is lowercased first, so "PDF" and "pdf" pick the same conversion.
            result = Converter.Run(
                spec.Kind, format.ToLowerInvariant(), spec.Inputs[0].Path, work.Path, ct, report.Report);
        }
        catch (ConvertException e)
        {
            // The converter's error key and message pass through unchanged.
            throw new TaskFailure(e.ErrorKey, e.Message);
        }

        var outputs = new List<TaskOutput>(2);

        // Move, not copy: the staged PDF is as big as the source.
        if (result.Pdf is { } pdf)
            outputs.Add(Move(pdf, Path.Combine(outDir, $"{spec.TaskId}.s1.pdf")));
        if (result.Manifest is { } manifest)
        {
            // Written in the work folder and then moved, so an interrupted write never leaves a
            // partial parts.json in outDir.
            string json = Path.Combine(work.Path, "parts.json");
            File.WriteAllText(json, manifest.ToJson());
            outputs.Add(Move(json, Path.Combine(outDir, $"{spec.TaskId}.parts.json")));
        }

        report.Finish();
        return new TaskEvent.Completed(spec.TaskId, outputs.ToArray(), result.Warnings.ToArray());
    }

    // Moves the file into place, replacing any earlier one, and returns it as an output.
    private static TaskOutput Move(string from, string to)
    {
        // overwrite: true lets a rerun with the same task id replace its earlier outputs instead
        // of throwing.
        File.Move(from, to, overwrite: true);
        return TaskOutput.Of(to);
    }
}
