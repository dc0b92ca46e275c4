using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Graphics.Operations.PathPainting;
using UglyToad.PdfPig.Graphics.Operations.TextShowing;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

/// <summary>A run of consecutive letters a later box covers.</summary>
internal sealed record ConcealedSpan(IReadOnlyList<Letter> Letters)
{
    public string Text => string.Concat(Letters.Select(l => l.Value));
}

/// <summary>
/// Text drawn and then painted over: letters whose centre lies in a filled rectangle that the page
/// paints after the letter's text-showing operator.
///
/// The order comes from the page's own operators. PdfPig numbers letters by text-showing operator
/// (<see cref="Letter.TextSequence"/>) and lists filled paths in painting order; when the page's
/// operators do not account for exactly those letters and paths (a form XObject draws some of
/// them, or the counts disagree) the order is not proven and nothing is reported.
/// </summary>
internal static class ConcealedText
{
    public static IReadOnlyList<ConcealedSpan> Find(PdfDocument doc, Page page, out bool couldNotProve)
    {
        // Every show and fill operator in order; the position in this list is the draw order.
        var shows = new List<int>();
        var fills = new List<int>();
        int order = 0;
        bool forms = false;
        foreach (IGraphicsStateOperation op in page.Operations)
        {
            switch (op)
            {
                case ShowText or ShowTextsWithPositioning or MoveToNextLineShowText or MoveToNextLineShowTextWithSpacing:
                    shows.Add(order++);
                    break;
                case FillPathEvenOddRule or FillPathNonZeroWinding or FillPathNonZeroWindingCompatibility
                    or FillPathEvenOddRuleAndStroke or FillPathNonZeroWindingAndStroke
                    or CloseFillPathEvenOddRuleAndStroke or CloseFillPathNonZeroWindingAndStroke:
                    fills.Add(order++);
                    break;
                case InvokeNamedXObject x when IsForm(doc, page, x.Name.Data):
                    forms = true;
                    break;
            }
        }

        var filled = page.Paths.Where(p => p.IsFilled).ToList();
        couldNotProve = forms || filled.Count != fills.Count
            || page.Letters.Any(l => l.TextSequence < 1 || l.TextSequence > shows.Count);
        if (couldNotProve)
            return [];

        // The boxes: each filled path's rectangles, with the moment it was painted.
        var boxes = filled.SelectMany((p, i) => p.Where(s => s.IsDrawnAsRectangle)
                .Select(s => s.GetBoundingRectangle()).OfType<PdfRectangle>().Select(r => (Rect: r, At: fills[i])))
            .ToList();

        var spans = new List<ConcealedSpan>();
        var run = new List<Letter>();
        foreach (Letter letter in page.Letters)
        {
            int drawn = shows[letter.TextSequence - 1];
            PdfPoint centre = letter.BoundingBox.Centroid;
            if (boxes.Any(b => b.At > drawn && Contains(b.Rect, centre)))
            {
                run.Add(letter);
                continue;
            }
            if (run.Count > 0) spans.Add(new ConcealedSpan(run));
            run = [];
        }
        if (run.Count > 0) spans.Add(new ConcealedSpan(run));
        return spans;
    }

    private static bool Contains(PdfRectangle r, PdfPoint p) =>
        p.X >= r.Left && p.X <= r.Right && p.Y >= r.Bottom && p.Y <= r.Top;

    /// <summary>Whether the page's XObject of that name may draw content of its own: anything but
    /// an image found under the page's own /Resources counts, so an unresolved name leaves the order
    /// unproven.</summary>
    private static bool IsForm(PdfDocument doc, Page page, string name) =>
        !(Resolve(doc, page.Dictionary.Data.GetValueOrDefault(NameToken.Resources.Data)) is DictionaryToken resources
          && Resolve(doc, resources.Data.GetValueOrDefault(NameToken.Xobject.Data)) is DictionaryToken xobjects
          && Resolve(doc, xobjects.Data.GetValueOrDefault(name)) is StreamToken stream
          && stream.StreamDictionary.Data.GetValueOrDefault(NameToken.Subtype.Data) is NameToken { Data: "Image" });

    private static IToken? Resolve(PdfDocument doc, IToken? t) =>
        t is IndirectReferenceToken r ? doc.Structure.GetObject(r.Data).Data : t;
}
