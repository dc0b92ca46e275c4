using System.Text;
using Lornetec.Bind.Pdf;
using Lornetec.Bind.Text;
using Lornetec.Bind.Worker.Contracts;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Actions;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.DocumentLayoutAnalysis.PageSegmenter;
using UglyToad.PdfPig.DocumentLayoutAnalysis.ReadingOrderDetector;
using UglyToad.PdfPig.Exceptions;
using UglyToad.PdfPig.Outline;
using PdfPoint = Lornetec.Bind.Text.PdfPoint;
using PageSize = Lornetec.Bind.Text.PageSize;

namespace Lornetec.Bind.Worker;

// text.extract reads T, the text of every page of inputs[0] with the evidence for each character,
// and writes it as "<TaskId>.text.json" in outDir (DocumentTextJson). Lines are joined by '\n', and
// a paragraph break (ParagraphBreaks) by FixturePageText.BlockBreak. Progress is per page.
internal static class TextExtractTask
{
    /// <summary>Names the extractor inside T: this reading over the PdfPig it runs on.</summary>
    public static readonly string ExtractorVersion =
        "bind-text/pdfpig-" + typeof(PdfDocument).Assembly.GetName().Version;

    public static TaskEvent.Completed Run(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        if (spec.Inputs.Length == 0) throw new TaskFailure("internal", "text.extract needs an input");
        if (!spec.Options.TryGetValue("outDir", out string? outDir))
            throw new TaskFailure("internal", "text.extract needs an outDir");

        Directory.CreateDirectory(outDir);
        using var report = new ProgressThrottle(progress);
        DocumentText text;
        try
        {
            text = Extract(StoredFile.ReadAllBytes(spec.Inputs[0].Path), spec.Inputs[0].Hash, report.Report, ct);
        }
        catch (PdfDocumentEncryptedException e)
        {
            throw new TaskFailure("needsPassword", e.Message);
        }
        catch (PdfDocumentFormatException e)
        {
            throw new TaskFailure("corrupt", e.Message);
        }

        string file = Path.Combine(outDir, $"{spec.TaskId}.text.json");
        using (var stream = File.Create(file))
        {
            new DocumentTextJson().Write(text, stream);
        }

        // Final progress only once the text file is closed.
        report.Finish();
        return new TaskEvent.Completed(spec.TaskId, [TaskOutput.Of(file)], []);
    }

    internal static DocumentText Extract(byte[] pdf, string inputHash, Action<int, int> progress, CancellationToken ct)
    {
        using var doc = PdfDocument.Open(pdf);
        var fonts = new FontTable(doc);
        var pages = new List<PageText>(doc.NumberOfPages);
        var links = new List<DocumentLink>();
        for (int n = 1; n <= doc.NumberOfPages; n++)
        {
            ct.ThrowIfCancellationRequested();
            var page = doc.GetPage(n);
            pages.Add(Page(doc, page, fonts));
            // Goto links within the document; links to a file, a URI or a named action are not
            // page links.
            foreach (var annotation in page.GetAnnotations())
                if (annotation.Type == AnnotationType.Link && annotation.Action is GoToAction { Destination: { } to })
                    links.Add(new DocumentLink(n, to.PageNumber));
            progress(n, doc.NumberOfPages);
        }

        var bookmarks = new List<DocumentBookmark>();
        if (doc.TryGetBookmarks(out var outline))
            Flatten(outline.Roots, bookmarks);
        return new DocumentText(inputHash, ExtractorVersion, pages, [.. fonts.Infos]) { Links = links, Bookmarks = bookmarks };
    }

    private static PageText Page(PdfDocument doc, Page page, FontTable fonts)
    {
        // Each letter's address in the content (the glyph a mark names), where the page's letter
        // map reconciles with its letters; none on a page it refuses.
        var ids = new Dictionary<Letter, GlyphId>(ReferenceEqualityComparer.Instance);
        try
        {
            LetterMap map = LetterMaps.Walk(doc, page.Number);
            if (map.Pair(page.Letters) is { } pairs)
                for (int i = 0; i < pairs.Length; i++) ids[page.Letters[i]] = map.IdOf(pairs[i]);
        }
        catch (RefusedException)
        {
        }

        var toUser = ToUser(page);
        PdfRectangle media = page.MediaBox.Bounds, crop = page.CropBox.Bounds;
        var cropQuad = Quad.FromRect((float)crop.Left, (float)crop.Bottom, (float)crop.Width, (float)crop.Height);

        // Reading order: Docstrum blocks ordered by the unsupervised detector, each block's lines
        // in its own order; the block index feeds the paragraph test.
        var words = page.GetWords().Where(w => w.Letters.Count > 0).ToList();
        var blocks = UnsupervisedReadingOrderDetector.Instance.Get(DocstrumBoundingBoxes.Instance.GetBlocks(words)).ToList();
        var lines = blocks.SelectMany((b, i) => b.TextLines.Select(l => new ParagraphBreaks.Line(l.Words, i))).ToList();
        bool[] breaks = ParagraphBreaks.Before(lines);

        var text = new StringBuilder();
        var glyphs = new List<Glyph>();
        var wordStarts = new List<int>();
        for (int l = 0; l < lines.Count; l++)
        {
            if (l > 0) text.Append(breaks[l] ? FixturePageText.BlockBreak : "\n");
            for (int w = 0; w < lines[l].Words.Count; w++)
            {
                if (w > 0) text.Append(' ');
                wordStarts.Add(text.Length);
                foreach (var letter in lines[l].Words[w].Letters)
                {
                    var box = Map(toUser, letter.BoundingBox);
                    var font = fonts.IdOf(letter);
                    var flags = GlyphFlags.None;
                    if (letter.RenderingMode is TextRenderingMode.Neither or TextRenderingMode.NeitherClip)
                        flags |= GlyphFlags.Invisible;
                    if (fonts.MissingMapping(font)) flags |= GlyphFlags.UnreadableFont;
                    if (!Inside(crop, toUser, letter.BoundingBox.Centroid)) flags |= GlyphFlags.OutsideCropBox;
                    glyphs.Add(new Glyph(text.Length, letter.Value.Length, box, font, flags, null)
                        { Id = ids.TryGetValue(letter, out var id) ? id : null });
                    text.Append(letter.Value);
                }
            }
        }

        return new PageText(page.Number, new PageSize((float)crop.Width, (float)crop.Height), page.Rotation.Value,
            glyphs.Count > 0 ? TextOrigin.Own : TextOrigin.None, null, null, text.ToString(), glyphs, wordStarts)
        {
            MediaBox = Quad.FromRect((float)media.Left, (float)media.Bottom, (float)media.Width, (float)media.Height),
            CropBox = cropQuad,
        };
    }

    /// <summary>PdfPig lays letters out in the displayed page (crop box origin, /Rotate applied);
    /// T is in unrotated user space. Same mapping as the redactor's PigSpace.</summary>
    private static Func<UglyToad.PdfPig.Core.PdfPoint, PdfPoint> ToUser(Page page)
    {
        PdfRectangle a = page.MediaBox.Bounds, c = page.CropBox.Bounds;
        double left = Math.Max(a.Left, c.Left), bottom = Math.Max(a.Bottom, c.Bottom),
            right = Math.Min(a.Right, c.Right), top = Math.Min(a.Top, c.Top);
        // Boxes that do not overlap leave the crop box as it is.
        if (!(right > left) || !(top > bottom)) (left, bottom, right, top) = (c.Left, c.Bottom, c.Right, c.Top);
        (double A, double B, double C, double D, double E, double F) m = (((page.Rotation.Value % 360) + 360) % 360) switch
        {
            90 => (0, 1, -1, 0, right, bottom),
            180 => (-1, 0, 0, -1, right, top),
            270 => (0, -1, 1, 0, left, top),
            _ => (1, 0, 0, 1, left, bottom),
        };
        return p => new PdfPoint((float)(m.A * p.X + m.C * p.Y + m.E), (float)(m.B * p.X + m.D * p.Y + m.F));
    }

    private static Quad Map(Func<UglyToad.PdfPig.Core.PdfPoint, PdfPoint> toUser, PdfRectangle r) =>
        new(toUser(r.BottomLeft), toUser(r.BottomRight), toUser(r.TopRight), toUser(r.TopLeft));

    private static bool Inside(PdfRectangle crop, Func<UglyToad.PdfPig.Core.PdfPoint, PdfPoint> toUser,
        UglyToad.PdfPig.Core.PdfPoint p)
    {
        var u = toUser(p);
        return u.X >= crop.Left && u.X <= crop.Right && u.Y >= crop.Bottom && u.Y <= crop.Top;
    }

    /// <summary>Outline entries depth first, the ones without a page left out.</summary>
    private static void Flatten(IEnumerable<BookmarkNode> nodes, List<DocumentBookmark> into)
    {
        foreach (var node in nodes)
        {
            if (node is DocumentBookmarkNode { PageNumber: var page }) into.Add(new DocumentBookmark(node.Title, page));
            Flatten(node.Children, into);
        }
    }
}
