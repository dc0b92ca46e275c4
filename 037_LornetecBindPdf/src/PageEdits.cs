namespace Lornetec.Bind.Pdf;

using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics.Operations;

/// <summary>
/// Applies one page's redaction edits to a page owned by a larger document and commits them.
/// </summary>
/// <remarks>
/// Constructed against an already open document and page; the page's letter map and content writer are only built when first asked for.
/// </remarks>
internal sealed class PageEdits(QPdfDoc doc, QPdfPage page, PdfDocument source, int pageNumber)
{
    /// <summary>
    /// Keyed by frame and operator index, so requiring the same show twice still needs only one
    /// claim to withdraw it.
    /// </summary>
    private readonly HashSet<(ContentFrame Frame, int Op)> namedNeedsStrip = [];

    private readonly List<Action> afterCommit = [];

    private LetterMap? map;

    /// <summary>The page's letters, maps and forms: the topology every edit locates itself from.</summary>
    public LetterMap Map => map ??= LetterMaps.Walk(source, pageNumber);

    private PageContentWriter? writer;

    /// <summary>The writer for the page's content stream and its Forms.</summary>
    public PageContentWriter Writer => writer ??= new PageContentWriter(doc, page, Map.Root);

    // A named text show that must be stripped before the page may commit; claiming it withdraws the requirement.
    public void RequireNamedTextStripped(ContentFrame frame, int op) => namedNeedsStrip.Add((frame, op));

    public void ClaimNamedText(ContentFrame frame, int op) => namedNeedsStrip.Remove((frame, op));

    // Actions run once the page's edits have been committed.
    public void AfterCommit(Action action) => afterCommit.Add(action);

    /// <summary>Performs the page's queued removals and overlays, if there were any.</summary>
    /// <returns>A reason the page could not be edited, or <c>null</c> once it has.</returns>
    public string? Commit()
    {
        // This is checked before the writer commits, so nothing is written while a required strip
        // is outstanding.
        if (namedNeedsStrip.Count > 0)
        {
            return "namedReplacementText";
        }

        // With no writer, no content was touched. Reporting and retiring are skipped, but the
        // follow-up actions still run.
        if (writer is { } written)
        {
            // A writer refusal returns before anything is reported or retired, and no follow-up
            // action runs.
            if (written.Commit() is { } refusal)
            {
                return refusal;
            }

            // Every cloned form and replaced image is reported as replaced on this page.
            RewriteBackstop backstop = RewriteBackstop.For(doc);

            // Distinct keeps a stream that is both a cloned form and a replaced image from being
            // reported twice.
            foreach (IndirectReference reference in written.Cloned.Select(static c => c.Item1.Form!.Value)
                         .Concat(written.ReplacedImages.Select(static i => i.Item3))
                         .Distinct())
            {
                if (doc.GetObject((int)reference.ObjectNumber, reference.Generation) is QPdfStream stream)
                {
                    backstop.Replaced(pageNumber, stream);
                }
            }

            // The originals the edits made redundant are retired; only removed XObject invocations count among the removed operators.
            string? retired = LetterMaps.RetireOriginals(
                source,
                doc,
                pageNumber,
                Map,
                written.Cloned,
                [.. written.ReplacedImages],
                [.. written.RemovedOps.Where(static r => r.Item1.Ops[r.Item2] is InvokeNamedXObject)]);

            if (retired is not null)
            {
                return retired;
            }
        }

        // Actions run in queued order. The first that throws stops the rest, and its failure is
        // returned as a reason instead.
        try
        {
            foreach (Action action in afterCommit)
            {
                action();
            }
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            return "writeFailed: " + e.GetType().Name + ": " + e.Message;
        }

        return null;
    }
}
