using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lornetec.Bind.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Lornetec.PDF.Qpdf;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>One row of the index. <see cref="PagesCell"/> is the <c>{indexNo}/{bundleTotal}</c> cell: numeral
/// part in the text body, <c>/{total}</c> raised in small type. Both are null for the column-less index.</summary>
internal sealed record IndexRow(string EntryId, int Page, Extent Area)
{
    public Extent? PagesCell { get; init; }
}

/// <summary>What <see cref="FrontMatterRenderer.Render"/> produced: a one-page (or multi-page if the
/// index spilled) PDF plus where each title is, for link and bookmark emission.</summary>
internal sealed class FrontMatterLayout : IDisposable
{
    public FrontMatterLayout(string pdfPath, int pageCount, int coverPages, IReadOnlyList<IndexRow> rows)
    {
        PdfPath = pdfPath;
        PageCount = pageCount;
        CoverPages = coverPages;
        Rows = rows;
    }

    public string PdfPath { get; }
    public int PageCount { get; }
    /// <summary>Pages given to the cover. The index pages follow them.</summary>
    public int CoverPages { get; }
    public IReadOnlyList<IndexRow> Rows { get; }
    /// <summary>Number of index pages beyond the first (0 normally).</summary>
    public int IndexSpill { get; init; }
    /// <summary>entryId → the DOCX table row that prints that title. The engine's table-to-PDF pipeline
    /// carries the row's source XML element through as <see cref="TableRowFrame.ModelElement"/> and the
    /// table model as <see cref="TableFrame.Table"/>, so both are reference-compared here.</summary>
    public IReadOnlyDictionary<string, TitleCell> TitleCells { get; set; } = new Dictionary<string, TitleCell>();
    /// <summary>Title cover only: the text of each rendered cover page, so the markGenerator can check that
    /// translated UI labels fit (tag wrap, label box). Empty when the cover is an image-only template.</summary>
    public IReadOnlyList<string> PackText { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Disposing deletes the layout's PDF, so read everything needed from the file first.
    /// </summary>
    public void Dispose() => Assembler.DeleteScratch(PdfPath);
}

/// <summary>
/// Renders the generated part of the front matter: cover details and/or index page(s)
/// (<see cref="FrontMatterRequest"/>).
/// </summary>
internal static partial class FrontMatterRenderer
{
    public static FrontMatterLayout Render(FrontMatterRequest request, PaperSize paper,
        BundleNumbering numbering, string workDir, CancellationToken ct,
        Action<double>? progress = null)
    {
        // Without an index template there are no lines.
        var lines = request.Index is { } tmpl ? Lines(tmpl, numbering) : [];
        return Render(request, paper, lines, workDir, progress, ct);
    }

    private static FrontMatterLayout Render(FrontMatterRequest request, PaperSize paper,
        IReadOnlyList<IndexLine> lines, string workDir, Action<double>? progress, CancellationToken ct)
    {
        // With no cover, the whole front matter is one DOCX render, and its title cells come from
        // the same inputs.
        if (request.Cover is not { } cover)
        {
            var bytes = FrontMatterDocx.Build(request, paper, lines);
            var single = Render(Dress.Value?.Invoke(bytes) ?? bytes, request, lines, workDir, "frontmatter.pdf", progress, ct);
            single.TitleCells = FrontMatterDocx.TitleCells(request, paper, lines);
            return single;
        }

        // Checked template render: the same content composed into the uploaded PDF's fields on the same
        // engine.
        var template = request.Template;
        // A built-in cover gives no text font, so the index builds without one even when
        // IndexWidths is set.
        var (coverBytes, textFont) = template is null
            ? (BuiltInCovers.Dressed(request, paper), null)
            : TemplateCover.Checked(template, paper, workDir);
        var coverPdf = TemplateCover.Cover(coverBytes, cover, request.Labels, request.Placeholders);
        // Cover pack for the label-fit check: the same cover with its details blanked and its labels kept.
        var packText = RenderCoverPackText(coverBytes, cover, request, workDir, ct);
        if (request.Index is null) // cover-only request
        {
            var solo = Render(coverPdf, request, lines, workDir, "frontmatter.pdf", progress, ct);
            solo.PackText = packText;
            return solo;
        }

        // Cover and index render separately and are then joined page for page.
        var indexReq = request with { Cover = null };
        // Only PageCount is read after the join. The cover.pdf scratch file is deleted when the
        // method returns.
        using var coverLayout = Render(coverPdf, request with { Index = null },
            Array.Empty<IndexLine>(), workDir, "cover.pdf",
            progress is null ? null : new Action<double>(f => progress(f / 2)), ct);
        var indexBytes = FrontMatterDocx.Build(indexReq, paper, lines, null, request.IndexWidths is null ? null : textFont);
        var indexLayout = Render(Dress.Value?.Invoke(indexBytes) ?? indexBytes, indexReq, lines,
            workDir, "index.pdf", progress is null ? null : new Action<double>(f => progress(0.5 + f / 2)), ct);
        // The index scratch PDF is deleted when the method returns. By then its pages are already
        // copied into the joined file and its rows read.
        using var indexScratch = indexLayout;
        var joinedPath = Path.Combine(workDir, "frontmatter.pdf");
        using (var joined = File.Create(joinedPath))
        using (var merged = QPdfDoc.CreateEmpty())
        using (var coverDoc = QPdfDoc.Load(new FilePath(coverLayout.PdfPath)))
        using (var indexDoc = QPdfDoc.Load(new FilePath(indexLayout.PdfPath)))
        {
            // Cover pages go in first. The row shift below assumes this order.
            merged.AppendPagesFrom(coverDoc);
            merged.AppendPagesFrom(indexDoc);
            merged.Save(joined);
        }
        var rows = new List<IndexRow>();
        foreach (var r in indexLayout.Rows)
        {
            // The joined file puts every cover page before the index, so each row's page moves by
            // the cover's page count. With a two-page cover, a row on index page 1 lands on page
            // 3.
            var shifted = r with { Page = r.Page + coverLayout.PageCount };
            rows.Add(shifted);
        }
        // No Scrub of the join: for a template the cover is the uploaded PDF, and for a built-in cover it is
        // generator-controlled.
        return new FrontMatterLayout(joinedPath, coverLayout.PageCount + indexLayout.PageCount, coverLayout.PageCount, rows)
        {
            IndexSpill = indexLayout.IndexSpill,
            TitleCells = FrontMatterDocx.TitleCells(indexReq, paper, lines, null,
                request.IndexWidths is null ? null : textFont),
            PackText = packText,
        };
    }

    /// <summary>
    /// The cover rendered with blank details but its labels kept, so the caller can measure it for
    /// overflow. Blank detail fields collapse, which is exactly the empty case that must fit. Unscrubbed:
    /// the text is only measured.
    /// </summary>
    private static List<string> RenderCoverPackText(byte[] templateBytes, CoverDetails cover,
        FrontMatterRequest request, string workDir, CancellationToken ct)
    {
        var loose = cover with
        {
            Court = "", CaseNumber = "", CaseTitle = "", Parties = [],
            Hearing = "", BundleTitle = "", PreparedBy = "",
            Custom = new Dictionary<string, string>(),
        };
        var pdf = TemplateCover.Cover(templateBytes, loose, request.Labels, null);
        // The with-expression copy takes the changes below, so the caller's request keeps its
        // cover and index.
        var req = request with
        {
            Cover = loose,
            // Without an index, the measured pages hold only cover text.
            Index = null,
        };
        using var layout = Render(pdf, req, [], workDir, "cover-pack.pdf", null, ct);
        using var doc = PdfDocument.Open(layout.PdfPath);
        return doc.GetPages().Select(p => TermsCheck.PageText(p).Item1).ToList();
    }

    /// <summary>
    /// Cleans a generated front-matter PDF in place and strips its image metadata; throws when image
    /// metadata could not be removed.
    /// </summary>
    internal static void Scrub(string path, string workDir)
    {
        // The whole file is read before loading, so it is not held open when it is overwritten. If
        // cleaning or the metadata check throws, the file on disk stays unchanged.
        using var ms = new MemoryStream();
        using (var doc = QPdfDoc.Load(new MemoryStream(File.ReadAllBytes(path), writable: false)))
        {
            DocumentCleaner.Clean(doc, GeneratedContent);
            var (_, unsafeRemovals) = ImageMetadata.Strip(doc, TempFileFactory.ForCustomDir(Path.GetFullPath(workDir)));
            // Only the first failed removal is reported.
            if (unsafeRemovals.Count > 0)
                throw new InvalidOperationException(
                    $"front matter page {unsafeRemovals[0].Page}: image metadata not removed ({unsafeRemovals[0].Detail})");
            doc.Save(ms);
        }
        File.WriteAllBytes(path, ms.ToArray());
    }

    /// <summary>Cleaning plan for generator-made front matter.</summary>
    private static readonly CleaningPlan GeneratedContent =
        new(false, true, true, true, true, false);

    /// <summary>
    /// The index entries in pagination order, identical to what the body will list: flat assembly order,
    /// each entry qualified by the innermost volume and major section above it.
    /// </summary>
    internal static List<IndexLine> Lines(IndexTemplate index, BundleNumbering numbering)
    {
        var lines = new List<IndexLine>();
        IndexLine Line(EntryPages e)
        {
            var entry = e.Flat.Entry;
            return new IndexLine(entry.Id, entry.Title, entry.Tab ?? "",
                IndexDates.Format(entry.Date, index.DateFormat), entry.Label ?? "",
                e.IndexLabel, entry.Content is EntryContent.Withdrawn ? IndexMark.Withdrawn : entry.Mark)
            {
                Note = entry.Note is { PrintOnIndex: true } n ? n.Text : "",
                MainPage = entry.MainPage ?? "",
            };
        }
        if (!index.GroupBySection)
            return numbering.Entries.Select(Line).ToList();
        // An entry with no section resets current to null. A section that resumes after such an
        // entry gets its heading again: sections A, none, A print two A headings.
        AssemblySection? current = null;
        foreach (var e in numbering.Entries)
        {
            // Each new section prints as a heading line before its first entry.
            if (e.Flat.Section is { } s && s != current)
                lines.Add(new IndexLine(null, s.Number is { Length: > 0 } n ? $"{n} {s.Title}" : s.Title,
                    "", "", "", "", IndexMark.None));
            current = e.Flat.Section;
            lines.Add(Line(e));
        }
        return lines;
    }

    /// <summary>
    /// Dresses the generated front matter before it renders. Unset, the built bytes render as they are.
    /// </summary>
    internal static readonly AsyncLocal<Func<byte[], byte[]>?> Dress = new();

    internal static readonly AsyncLocal<bool> Unscrubbed = new();
}
