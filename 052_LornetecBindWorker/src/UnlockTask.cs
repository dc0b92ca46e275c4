using Lornetec.Bind.Conversion;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Worker;

// Opens a password-protected source with the password the engine passes in spec.Secret (never on the
// command line) and writes an unprotected copy: a PDF is decrypted by qpdf, an office file (the
// format option names it) is converted to PDF with the password. A missing or wrong password fails
// with needsPassword.
internal static class UnlockTask
{
    public static TaskEvent.Completed Run(TaskSpec spec, CancellationToken ct)
    {
        if (spec.Inputs.Length == 0) throw new TaskFailure("internal", "unlock needs an input");
        if (!spec.Options.TryGetValue("outDir", out string? outDir))
            throw new TaskFailure("internal", "unlock needs an outDir");

        Directory.CreateDirectory(outDir);
        string output = Path.Combine(outDir, $"{spec.TaskId}.unlocked.pdf");
        try
        {
            ct.ThrowIfCancellationRequested();
            if (spec.Options.TryGetValue("format", out string? format))
                OfficePdf.ToPdf(format.ToLowerInvariant(), spec.Inputs[0].Path, output, ct, password: spec.Secret);
            else
                PdfFiles.Unlock(spec.Inputs[0].Path, spec.Secret ?? "", output);
        }
        catch (ConvertException e)
        {
            // No half-written copy stays behind a failure.
            File.Delete(output);
            throw new TaskFailure(e.ErrorKey, e.Message);
        }
        catch (OperationCanceledException)
        {
            File.Delete(output);
            throw;
        }

        return new TaskEvent.Completed(spec.TaskId, [TaskOutput.Of(output)], []);
    }
}
