using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.Utilities.NetStandard.Files;
using UglyToad.PdfPig;

namespace Lornetec.Bind.Pdf;

/// <summary>Applies a redaction plan during a qpdf rewrite</summary>
public sealed class PageRedactor
{
    private readonly IReadOnlyList<IPageEditStep> steps;

    private readonly string? tempDirectory;

    public PageRedactor(IReadOnlyList<IPageEditStep> steps, string? tempDirectory = null) =>
        (this.steps, this.tempDirectory) = (steps, tempDirectory);

    public static IReadOnlyList<IPageEditStep> DefaultSteps { get; } =
        [new TextEditStep(), new PathEditStep(), new ImageEditStep(), new MarkedContentEditStep(), new ObjectEditStep()];

    /// <summary>
    /// Stages one redacted PDF in <paramref name="output"/> and returns its outcome.
    /// Nothing is written to <paramref name="output"/> when a rendered page is unsafe
    /// or a removal leaked - the caller publishes only on success.
    /// </summary>
    public RewriteReport Rewrite(Stream input, RedactionPlan plan, Stream output,
        IProgress<(int Done, int Total)> pages, CancellationToken ct)
    {
        // The input is buffered once because qpdf, PdfPig and the backstop each need the same
        // bytes, and the input stream may not be seekable.
        using var source = new MemoryStream();
        input.CopyTo(source);
        var bytes = source.ToArray();

        // A read-only stream over the shared buffer, so qpdf cannot alter the bytes PdfPig and the
        // backstop read.
        using var doc = QPdfDoc.Load(new MemoryStream(bytes, writable: false));
        using var reader = PdfDocument.Open(bytes);
        using var backstop = RewriteBackstop.For(doc);
        backstop.Begin(bytes);

        var objectEdit = new ObjectRedactor(doc, plan.Objects);
        // If any planned object is missing, the method returns before any page is touched, and the
        // report records zero bytes written.
        if (objectEdit.Missing.Count > 0)
        {
            return new RewriteReport(objectEdit.Missing, [], new SizeChange(bytes.Length, 0));
        }

        var outcomes = new List<PageOutcome>();
        var removed = new List<RemovedItem>();

        // Pages to be rasterized are replaced only after every page edit and
        // every document-level change has been applied
        var raster = new List<(PageEditContext Page, IReadOnlyList<Quad> Coverage, int Dpi)>();

        var redactions = CleaningPages.Expand(doc, reader, plan, ct);
        foreach (var redaction in redactions)
        {
            ct.ThrowIfCancellationRequested();

            // Redaction page numbers start at 1, while qpdf page indexes start at 0.
            var qPage = doc.GetPage(redaction.Page - 1);
            var page = new PageEditContext(doc, qPage, reader, redaction, plan);

            // Over a whole page the raster is the black box itself
            if (redaction is { WholePage: false, RasterDpi: { } rasterDpi })
            {
                // The raster coverage is recorded before Apply edits the page.
                raster.Add((page, [.. page.Beneath(), .. redaction.Coverage], rasterDpi));
            }

            outcomes.Add(Apply(page, removed, ct));
            pages.Report((outcomes.Count, redactions.Count));
        }

        // A single unsafe page stops the run before any document-level change is made.
        if (outcomes.Any(o => o is PageOutcome.Unsafe))
        {
            return new RewriteReport(outcomes, [], new SizeChange(bytes.Length, 0));
        }

        // Object removal, cleaning and rotations before any page is rasterized,
        // so the rendering sees the final document
        removed.AddRange(objectEdit.Apply());
        removed.AddRange(DocumentCleaner.Clean(doc, plan.Cleaning));
        PageRotations.Apply(doc, plan.PageOps);

        if (raster.Count > 0)
        {
            using var staged = new MemoryStream();
            // The staged document is rendered once, and that one rendering is shared by every page
            // to be rasterized.
            doc.Save(staged);
            var rendering = staged.ToArray();

            foreach (var (page, coverage, dpi) in raster)
            {
                ct.ThrowIfCancellationRequested();

                var number = page.Redaction.Page;
                var outcome = RasterPage.Replace(page, removed, rendering, coverage, dpi, ct);
                // The raster outcome replaces the first outcome with the same page number.
                outcomes[outcomes.FindIndex(o => o.Page == number)] = outcome;
            }

            if (outcomes.Any(o => o is PageOutcome.Unsafe))
            {
                return new RewriteReport(outcomes, [], new SizeChange(bytes.Length, 0));
            }
        }

        var violations = backstop.Check(doc, reader);
        if (violations is { Count: > 0 })
        {
            var all = new List<PageOutcome>();
            // A page with a violation reports only the violation, so no page appears twice.
            all.AddRange(outcomes.Where(o => violations.All(r => r.Page != o.Page)));
            all.AddRange(violations);
            return new RewriteReport(all, [], new SizeChange(bytes.Length, 0));
        }

        // Image metadata is stripped last, once every other edit has been made
        var (imageRemovals, imageUnsafe) = ImageMetadata.Strip(doc, tempDirectory is null
            ? TempFileFactory.Default
            : TempFileFactory.ForCustomDir(Path.GetFullPath(tempDirectory)));
        if (imageUnsafe.Count > 0)
        {
            var all = new List<PageOutcome>();
            all.AddRange(outcomes.Where(o => imageUnsafe.All(r => r.Page != o.Page)));
            all.AddRange(imageUnsafe);
            return new RewriteReport(all, [], new SizeChange(bytes.Length, 0));
        }

        removed.AddRange(imageRemovals);

        // The written size is measured only on a seekable output; otherwise it is reported as 0.
        var start = output.CanSeek ? output.Position : 0;
        doc.Save(output, linearize: true);
        var written = output.CanSeek ? output.Position - start : 0;

        return new RewriteReport(outcomes, removed, new SizeChange(bytes.Length, written));
    }

    private PageOutcome Apply(PageEditContext page, List<RemovedItem> removed, CancellationToken ct)
    {
        // A whole-page redaction blanks the page
        if (page.Redaction.WholePage)
        {
            // Whole-page redactions skip the edit steps entirely.
            return WholePage.Blank(page, removed);
        }

        var collected = new List<RemovedItem>();
        var outcome = RunSteps(page, steps, collected, ct);

        // A whole image that cannot be matched word-by-word has still to go,
        // and the raster covers the page afterwards so the pixel goes with it
        if (outcome is PageOutcome.Unsafe unsafeOutcome && unsafeOutcome.Detail != "commit"
            && page.Redaction.RasterDpi is not null)
        {
            collected.Clear();
            var whole = steps.OfType<ImageEditStep>().ToList();
            var bare = new PageEditContext(page.Doc, page.Page, page.Source,
                page.Redaction with { Rects = [], Ranges = [] }, page.Plan);

            // When the page has whole images, the original unsafe outcome stands if there is no
            // image step or if the image step also refuses.
            if (page.Redaction.WholeImages.Count > 0
                && (whole.Count == 0 || RunSteps(bare, whole, collected, ct) is PageOutcome.Unsafe))
            {
                return unsafeOutcome;
            }

            // The page is marked unchanged for now, and the raster outcome replaces it later.
            outcome = new PageOutcome.Unchanged(unsafeOutcome.Page);
        }

        removed.AddRange(collected);
        return outcome;
    }

    /// <summary>Runs the steps and commits once, or reports why no edit could be made</summary>
    private static PageOutcome RunSteps(PageEditContext page, IReadOnlyList<IPageEditStep> steps,
        List<RemovedItem> removed, CancellationToken ct)
    {
        var number = page.Redaction.Page;
        var stats = default(RewriteStats);
        var edited = false;

        foreach (var step in steps)
        {
            var result = step.Apply(page, ct);
            if (result is StepOutcome.Refused refused)
            {
                // The first refusal ends the run, so later steps are not run and no commit is
                // made. The detail is the step id, followed by the refusal's own detail when it
                // has one.
                return new PageOutcome.Unsafe(number, refused.Reason, refused.Detail is null ? step.Id : $"{step.Id}: {refused.Detail}");
            }

            if (result is not StepOutcome.Edited { Stats: var s, Removed: var r })
            {
                continue;
            }
            edited = true;
            stats += s;
            removed.AddRange(r);
        }

        // Commit runs once after all steps, even when no step made an edit.
        var commit = page.Edits.Commit();
        if (commit is not null)
        {
            // The detail "commit" lets Apply tell commit failures apart from step refusals.
            return new PageOutcome.Unsafe(number, commit, "commit");
        }
        return edited ? new PageOutcome.Rewritten(number, stats) : new PageOutcome.Unchanged(number);
    }
}
