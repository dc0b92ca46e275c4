using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Where each marked-content span lands on its page, from PdfPig's marked-content tree. Answers, for a <c>BMC</c>/<c>BDC</c> a
/// pre-pass saw, whether its span draws anywhere the reviewer marked for redaction, so weeding can remove it rather than leave
/// the replacement as visible text. A span's bounds are computed from what it actually draws.
/// </summary>
internal sealed class SpanExtents
{
    private readonly bool Readable;
    private readonly Dictionary<int, Box?> ByMcid = new();

    // Keyed by tag, ActualText, Alt and E, in the order the spans were met; used for spans without an /MCID.
    private readonly Dictionary<string, Queue<Box?>> ByTag = new();
    private readonly Affine User;

    public SpanExtents(PdfDocument source, int page)
    {
        IReadOnlyList<MarkedContentElement> spans;
        try
        {
            var pdfPigPage = source.GetPage(page);
            User = PigSpace.ToUser(pdfPigPage);
            spans = pdfPigPage.GetMarkedContents();
        }
        // An unreadable page leaves every span counted as touching.
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException or UglyToad.PdfPig.Core.PdfDocumentFormatException)
        { return; }
        Readable = true;
        foreach (var span in spans) FromTree(span);
    }

    private Box? FromTree(MarkedContentElement element)
    {
        var points = new List<PointD>();
        foreach (var letter in element.Letters) points.AddRange(PigSpace.Corners(letter.BoundingBox, User));
        foreach (var path in element.Paths)
        {
            if (path.GetBoundingRectangle() is { } r) points.AddRange(PigSpace.Corners(r, User));
        }
        foreach (var image in element.Images) points.AddRange(PigSpace.Corners(image.BoundingBox, User));

        // A span that draws nothing gets no box, so on a readable page it never counts as
        // touching.
        Box? box = points.Count > 0 ? Box.Of(points) : null;
        // A parent's box covers everything its children draw.
        foreach (var child in element.Children) box = Merge(box, FromTree(child));

        // A negative identifier means no /MCID. Spans that share an /MCID are merged into one box.
        if (element.MarkedContentIdentifier >= 0)
            ByMcid[element.MarkedContentIdentifier] = Merge(ByMcid.GetValueOrDefault(element.MarkedContentIdentifier), box);
        else
        {
            var key = TagKey(element.Tag, element.ActualText, element.AlternateDescription, element.ExpandedForm);
            (ByTag.TryGetValue(key, out var queue) ? queue : ByTag[key] = new()).Enqueue(box);
        }
        return box;
    }

    private static Box? Merge(Box? a, Box? b) => (a, b) switch
    {
        (null, _) => b,
        (_, null) => a,
        ({ } p, { } q) => new Box(Math.Min(p.X0, q.X0), Math.Min(p.Y0, q.Y0), Math.Max(p.X1, q.X1), Math.Max(p.Y1, q.Y1)),
    };

    /// <summary>
    /// The separator keeps fields from running together, and trimming the slash makes "/P" and "P"
    /// match.
    /// </summary>
    private static string TagKey(string? tag, string? actual, string? alternate, string? expanded) =>
        $"{tag?.TrimStart('/')}\u0001{actual}\u0001{alternate}\u0001{expanded}";

    /// <summary>
    /// Identifiers of the spans whose box reaches a reviewer's mark, so ordered tracking knows which extractor units to drop.
    /// When PdfPig could not read the page, every identifier counts as touched.
    /// </summary>
    public System.Func<int, bool> TouchedMcids(RedactionRegions regions) => Readable
        ? mcid => ByMcid.TryGetValue(mcid, out var b) && b is { } box && regions.Boxes.Any(r => r.Intersects(box))
        : _ => true;

    /// <param name="tag">
    /// Used for a span with no <c>/MCID</c> to find, in order, the extent PdfPig recorded for a span with the same tag and text.
    /// </param>
    public bool Touches(string tag, SpanProperties props, RedactionRegions regions)
    {
        if (!Readable) return true;
        Box? box;
        // Without an /MCID, each call dequeues one recorded extent for the same key, so each span
        // must be asked about once, in content order.
        if (props.Mcid is { } mcid)
        {
            // An /MCID that PdfPig did not record counts as touching.
            if (!ByMcid.TryGetValue(mcid, out box)) return true;
        }
        else if (!ByTag.TryGetValue(TagKey(tag, props.Text("/ActualText"), props.Text("/Alt"), props.Text("/E")), out var queue) || !queue.TryDequeue(out box))
        {
            // A span with no recorded extent left counts as touching.
            return true;
        }
        return box is { } b && regions.Boxes.Any(r => r.Intersects(b));
    }
}
