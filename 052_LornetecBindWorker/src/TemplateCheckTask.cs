/*
 * Runs the template.check task: it checks the single Word template input against the requested
 * paper size and writes the checker's output stream to a file in outDir. It then writes a JSON
 * verdict beside that file. For an accepted template, the output file is kept and its cover page
 * count is added to the verdict. For a rejected one, the file is deleted, so the task's outputs
 * hold only the verdict.
 */
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Utilities.NetStandard.Files;
using Directory = System.IO.Directory;

namespace Lornetec.Bind.Worker;

/// <summary>template.check: checks the Word template input, keeps the rendered output of an accepted template with its cover page count, and writes a <taskId>.template.json verdict.</summary>
internal static class TemplateCheckTask
{
    public static Lornetec.Bind.Worker.Contracts.TaskEvent.Completed Run(Lornetec.Bind.Worker.Contracts.TaskSpec spec)
    {
        if (spec.Inputs.Length != 1) throw new TaskFailure("internal", "template.check needs the docx input");
        if (!spec.Options.TryGetValue("outDir", out var outDir)) throw new TaskFailure("internal", "template.check needs an outDir");
        // A missing paper option reaches the default arm as null and fails like any unknown value.
        var paper = spec.Options.GetValueOrDefault("paper") switch
        {
            "A4" => PaperSize.A4,
            "Letter" => PaperSize.Letter,
            var p => throw new TaskFailure("internal", $"template.check paper '{p}'")
        };
        Directory.CreateDirectory(outDir);
        var pdfPath = Path.Combine(outDir, spec.TaskId + ".template.docx");
        TemplateCheck check;
        // Both usings end before the accepted check below, so the output stream is closed and
        // complete before its bytes are read back for the cover page count.
        using (var work = new WorkFolder(outDir))
        using (var pdfFs = File.Create(pdfPath))
            check = WordTemplate.Check(StoredFile.ReadAllBytes(spec.Inputs[0].Path), paper, pdfFs, TempFileFactory.ForCustomDir(work.Path));
        if (!check.Accepted) File.Delete(pdfPath);
        else {
            var raw = WordTemplate.CoverPages(File.ReadAllBytes(pdfPath));
            check = check with { CoverPages = raw };
        }
        var verdictPath = Path.Combine(outDir, spec.TaskId + ".template.json");
        using (var vfs = System.IO.File.Create(verdictPath)) VerifyJson.Write(check, vfs);
        return new(spec.TaskId, new[] { verdictPath, pdfPath }.Where(File.Exists).Select(a=>Lornetec.Bind.Worker.Contracts.TaskOutput.Of(a)).ToArray(), Array.Empty<string>());
    }
}
