using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Worker;

// assemble.bundle compiles the request and joins its prepared entries into the one bundle PDF.
// assemble.frontMatter renders only the front matter of the request as PDF pages.
internal static class AssembleBundleTask
{
    // options: outDir - required.
    // inputs: request (the JSON document AssemblyRequest.ToJson wrote), terms, then every staged
    //   file the request names by path.
    public static TaskEvent.Completed Run(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        // inputs[0] is the request and inputs[1] the terms; anything after them is a staged file.
        if (spec.Inputs.Length < 2)
            throw new TaskFailure("internal", "assemble.bundle needs request and terms inputs");
        if (!spec.Options.TryGetValue("outDir", out string? outDir))
            throw new TaskFailure("internal", "assemble.bundle needs an outDir");

        Directory.CreateDirectory(outDir);

        AssemblyRequest request;
        using (var requestStream = StoredFile.OpenRead(spec.Inputs[0].Path))
            request = VerifyJson.Read<AssemblyRequest>(requestStream);
        CompiledQuery terms;
        using (var termsStream = StoredFile.OpenRead(spec.Inputs[1].Path))
            terms = VerifyJson.Read<CompiledQuery>(termsStream);

        // The caller stages every file and lists it among the inputs; the request names staged
        // files by their staging path.
        var supplied = spec.Inputs.Skip(2).Select(i => i.Path).ToHashSet(StringComparer.Ordinal);

        // Every staged file the request names is checked before the bundle file is created. Paths
        // compare ordinally, so case must match exactly.
        var missing = Prepared(request.Root).FirstOrDefault(p => !supplied.Contains(p.Path));
        if (missing is not null)
            throw new TaskFailure(
                "internal", $"the request names an S3 that isn't an input: {missing.Path}");

        RequireTemplate(request, supplied);

        string doneFile = Path.Combine(outDir, spec.TaskId + ".bundle.pdf");

        using var report = new ProgressThrottle(progress);

        AssemblyResult result;
        try
        {
            using var work = new WorkFolder(outDir);
            // File.Create truncates a bundle left by an earlier run with the same task id.
            using var outStream = File.Create(doneFile);
            result = Assembler.Run(request, terms, outStream, work.Path, ct, report.Report);
        }
        catch (AssemblyException e)
        {
            // The message carries only the step and the inner exception's type name; the entry id
            // and step travel as their own fields.
            throw new TaskFailure("internal", $"{e.Step}: {e.InnerException?.GetType().Name}")
                { EntryId = e.EntryId, Step = e.Step };
        }

        report.Finish();

        // The assembly document is written even when no page was, so the caller always gets one.
        string resultFile = Path.Combine(outDir, spec.TaskId + ".assembly.json");
        using (var io = File.Create(resultFile))
            VerifyJson.Write(result, io);

        // No page written: the file created up front is deleted.
        if (!result.Written) File.Delete(doneFile);

        // File.Exists drops the deleted bundle, so the outputs hold one or two paths.
        return new TaskEvent.Completed(
            spec.TaskId,
            // The assembly document first, then the bundle if one was written.
            new[] { resultFile, doneFile }.Where(File.Exists).Select(Output).ToArray(),
            Array.Empty<string>());
    }

    // The front matter as PDF pages. inputs: the request, and optionally its staged template.
    public static TaskEvent.Completed FrontMatter(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        if (spec.Inputs.Length is < 1 or > 2)
            throw new TaskFailure("internal", "assemble.frontMatter needs the request input, and its template");
        if (!spec.Options.TryGetValue("outDir", out string? outDir))
            throw new TaskFailure("internal", "assemble.frontMatter needs an outDir");

        Directory.CreateDirectory(outDir);

        AssemblyRequest request;
        using (var requestStream = StoredFile.OpenRead(spec.Inputs[0].Path))
            request = VerifyJson.Read<AssemblyRequest>(requestStream);

        // With only the request input the set is empty, so a request naming a template fails here.
        RequireTemplate(request, spec.Inputs.Skip(1).Select(i => i.Path).ToHashSet(StringComparer.Ordinal));

        string pdfFile = Path.Combine(outDir, spec.TaskId + ".frontmatter.pdf");

        using var report = new ProgressThrottle(progress);

        (int Pages, int CoverPages) counts;
        // The using block disposes the work folder and closes the PDF before the counts file is
        // written.
        using (var work = new WorkFolder(outDir))
        using (var outStream = File.Create(pdfFile))
            counts = Assembler.FrontMatter(request, outStream, work.Path, ct, report.Report);

        report.Finish();

        string resultFile = Path.Combine(outDir, spec.TaskId + ".frontmatter.json");
        // Both values are ints, so nothing needs escaping; 12 pages with 2 cover pages gives
        // {"pages":12,"coverPages":2}.
        File.WriteAllText(resultFile, $"{{\"pages\":{counts.Pages},\"coverPages\":{counts.CoverPages}}}");

        return new TaskEvent.Completed(
            spec.TaskId,
            new[] { Output(pdfFile), Output(resultFile) },
            Array.Empty<string>());
    }

    // Every Prepared entry in the tree, sections included - the request-input check.
    private static IEnumerable<EntryContent.Prepared> Prepared(IEnumerable<AssemblyNode> nodes) =>
        nodes.SelectMany(n => n switch
        {
            AssemblySection s => Prepared(s.Children),
            AssemblyEntry { Content: EntryContent.Prepared p } => new[] { p },
            _ => Array.Empty<EntryContent.Prepared>()
        });

    // That the staged front matter template the request names arrived among the inputs.
    private static void RequireTemplate(AssemblyRequest request, IReadOnlySet<string> supplied)
    {
        // A request without front matter, or with front matter but no template, passes.
        if (request.FrontMatter?.Template is { } template && !supplied.Contains(template.Path))
            throw new TaskFailure(
                "internal", $"the request names a template that isn't an input: {template.Path}");
    }

    private static TaskOutput Output(string path) => TaskOutput.Of(path);
}
