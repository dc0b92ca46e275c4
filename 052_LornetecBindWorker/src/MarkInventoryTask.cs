using Lornetec.Bind.Pdf;
using Lornetec.Bind.Text;
using Lornetec.Bind.Worker.Contracts;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Exceptions;

namespace Lornetec.Bind.Worker;

// mark.inventory, the OI-8 (OCM-6) part that ran in the browser, which moved here: reads
// the marks and their per-character geometry from the ORIGINAL PDF and writes T.1 as a single .gz
// file whose final name is in Completed.Files (its first entry is the T.1 path), complying with
// TaskOutput.Of. OCM-7 no longer writes T.1 and T.2 from the browser, and instead the worker durably writes
// and persists T.1 as an ordinary verified file before displaying the original. T.1 is not an answer
// and carries no T.3 content. It works on T independent of any pair, so the browser fires it once
// after hashing and before any pair compare.
//
// Inputs[0] is the ORIGINAL PDF; outDir (tool.options) is where outputs go. Progress is reported
// per page as 0..P. The document is opened without a password.
internal static class MarkInventoryTask
{
    /// <summary>
    /// PdfPig's encrypted-document error becomes needsPassword and its format error becomes
    /// corrupt. Other exceptions propagate unchanged.
    /// </summary>
    public static TaskEvent.Completed Run(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        // Only Inputs[0] is read, and further inputs are ignored.
        if (spec.Inputs.Length == 0)
        {
            throw new TaskFailure("internal", "mark.inventory needs an input");
        }
        if (!spec.Options.TryGetValue("outDir", out var outDir))
        {
            throw new TaskFailure("internal", "mark.inventory needs an outDir");
        }
        Directory.CreateDirectory(outDir);
        ct.ThrowIfCancellationRequested();
        using var progressThrottle = new ProgressThrottle(progress, null);
        MarkInventory inventory;
        try
        {
            // The whole file is read into memory. The null means no password is tried.
            inventory = MarkInventoryReader.Read(StoredFile.ReadAllBytes(spec.Inputs[0].Path), spec.Inputs[0].Hash, null, progressThrottle.Report);
        }
        catch (PdfDocumentEncryptedException ex)
        {
            throw new TaskFailure("needsPassword", ex.Message);
        }
        catch (PdfDocumentFormatException ex)
        {
            throw new TaskFailure("corrupt", ex.Message);
        }
        string file = Path.Combine(outDir, spec.TaskId + ".inventory.json.gz");
        using (var stream = File.Create(file))
        {
            MarkInventoryJson.Write(inventory, stream);
        }
        // Final progress is sent only after the inventory file is closed.
        progressThrottle.Finish();
        return new TaskEvent.Completed(spec.TaskId, [TaskOutput.Of(file)], []);
    }
}
