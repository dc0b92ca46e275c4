using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// What <see cref="TemplateChecker"/> decided about the document that was sent it, and the document
/// itself when it was accepted. A refusal carries no document.
/// </summary>
public sealed record CheckedTemplate(TemplateCheck Check, byte[]? Stored);

/// <summary>Runs template.check on the worker and hands the verdict back.</summary>
public static class WorkerTemplateChecker {
    static readonly TimeSpan Budget = TimeSpan.FromSeconds(60);

    public static TemplateChecker Through(string root, TaskRunner run)
        => async (docx, paper, ct) => {
            // Its first 12 hex characters prefix the task id, and the whole hash names the input.
            var hash = Sha256Hex.Of(docx);
            // Unique per call, so concurrent checks of the same document never share a folder;
            // removed in finally.
            var scratch = Path.Combine(root, "tmp", $"template-{Guid.NewGuid():N}");
            Directory.CreateDirectory(scratch);

            try {
                var input = Path.Combine(scratch, "template.docx");
                await File.WriteAllBytesAsync(input, docx, ct).ConfigureAwait(false);

                var task = TaskSpec.Of(
                    $"template-{hash[..12]}-{Guid.NewGuid():N}", "template.check", Budget,
                    new Dictionary<string, string> {
                        ["outDir"] = Path.Combine(scratch, "out"),
                        ["paper"] = paper == PaperSize.Letter ? "Letter" : "A4",
                    },
                    [new TaskInput(hash, input)]);

                // The default priority, as for PII scan: this is the request's blocker.
                var ended = await run(new(task, PriorityClass.P1), ct).ConfigureAwait(false);
                TaskOutput[] outputs;

                switch (ended) {
                    // Two outputs: the verdict first, then the document it judged.
                    case TaskEvent.Completed { Outputs: var o }: outputs = o; break;
                    case TaskEvent.Failed { ErrorKey: "cancelled" }: throw new OperationCanceledException();

                    // Worker failures other than cancellation surface as
                    // InvalidOperationException, not as a verdict.
                    default: throw new InvalidOperationException($"template.check ended {ended}");
                }

                TemplateCheck check;
                using (var s = new MemoryStream(Bytes(outputs[0])))
                    check = VerifyJson.Read<TemplateCheck>(s);

                // The document is read and hash-checked only on acceptance; a refusal never
                // touches outputs[1].
                return new CheckedTemplate(check, check.Accepted ? Bytes(outputs[1]) : null);
            } finally { EngineScratch.Remove(scratch); }
        };

    /// <summary>An output's bytes, refused unless they hash to what the worker reported.</summary>
    static byte[] Bytes(TaskOutput o) {
        var bytes = File.ReadAllBytes(o.TempPath);

        // A mismatch refuses the output, so a damaged or swapped file is neither parsed nor
        // returned.
        return Sha256Hex.Of(bytes) != o.Hash
            ? throw new InvalidDataException($"template.check output {o.TempPath} doesn't hash to {o.Hash}")
            : bytes;
    }
}
