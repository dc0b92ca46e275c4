using UglyToad.PdfPig;
using Lornetec.Bind.Text;
using Lornetec.Bind.Pdf.Verify;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// "improper": finds text concealed beneath opaque boxes in the output PDF.
/// Concealed spans that overlap a removed box are failures; the rest are
/// warnings. A page where the draw order could not be reconciled yields an
/// "incomplete" finding, never a silent pass.
/// </summary>
public sealed class ImproperCheck : IVerificationCheck
{
    public string Id => "improper";
    public bool NeedsPdfium => false;

    public CheckResult Run(VerifyContext context, PageRange pages, CancellationToken ct)
    {
        List<CheckFinding> fails = new();
        List<CheckFinding> warns = new();

        /* One parse of the output serves every page. */
        using PdfDocument weld = PdfDocument.Open(context.Output.Path);
        foreach (int number in pages.Pages())
        {
            ct.ThrowIfCancellationRequested();
            VerifyGeometry.PerPage(fails, number, () =>
            {
                UglyToad.PdfPig.Content.Page page = weld.GetPage(number);
                IReadOnlyList<ConcealedSpan> members = ConcealedText.Find(
                    weld, page, out bool couldNotProve);
                List<Quad> removed = VerifyGeometry.RemovedOn(context, number);

                // A page whose draw order is unproven fails if anything was removed on it, since a
                // box there may hide text under a removed area; otherwise it is only a warning.
                if (couldNotProve)
                {
                    (removed.Count > 0 ? fails : warns).Add(new CheckFinding(
                        number, "incomplete", null,
                        "draw order not reconciled; a box may hide text"));
                }

                // The incomplete finding added above still stands when no concealed span was
                // found.
                if (members.Count == 0)
                {
                    return;
                }

                var toUser = VerifyGeometry.ToUser(page);
                foreach (ConcealedSpan member in members)
                {
                    /* A span fails when any of its glyphs overlaps a box
                     * removed on this page; otherwise it is a warning. */
                    List<Quad> quads = member.Letters.Select(l => VerifyGeometry.ToUser(toUser, l.BoundingBox)).ToList();
                    // This is the axis-aligned bound of every glyph corner: glyphs spanning x 10
                    // to 40 and y 5 to 15 give a rect at (10, 5), 30 wide and 10 high.
                    Quad cover = QuadHull(quads);
                    CheckFinding finding = new(number, "improper", cover, $"{member.Text.Length} chars");
                    (quads.Any(q => removed.Any(b => b.Overlaps(q))) ? fails : warns).Add(finding);
                }
            });
        }

        return new CheckResult(Id, fails, warns);
    }

    /// <summary>
    /// The list must be non-empty, because Min and Max throw on an empty sequence.
    /// </summary>
    private static Quad QuadHull(List<Quad> boxes)
    {
        var points = boxes.SelectMany(b => new[] { b.P0, b.P1, b.P2, b.P3 }).ToList();
        float minX = points.Min(p => p.X);
        float minY = points.Min(p => p.Y);
        float maxX = points.Max(p => p.X);
        float maxY = points.Max(p => p.Y);
        return Quad.FromRect(minX, minY, maxX - minX, maxY - minY);
    }
}
