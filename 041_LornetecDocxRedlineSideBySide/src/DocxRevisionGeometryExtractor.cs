/*
 * Measures where one side's document lands on the page by painting each item in a distinct marker
 * colour and reading the colours back from a render. Extract first reads every colour in the clean
 * PDF, so a single FreshMarkers counter can hand out colours absent from it. Spans, match spans,
 * paragraphs, table cell paragraphs and numbering labels draw from that counter in turn.
 * SpanShader and NumberingShader write the colours into a docx copy, which is converted to PDF and
 * turned into per-colour regions by DocxLayout. Comment anchors are measured separately by
 * CommentGeometryExtractor, which renders through ShadedRender.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Lornetec.Docx.ChangeList.Layout;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Common;
using Lornetec.Docx.Processor;
using Lornetec.Docx.RedlineSideBySide;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Produces a <see cref="SideGeometry"/> for one side's tree: uses (or renders) the clean PDF,
/// mints a unique marker colour per text span, match span, paragraph mark, table cell paragraph
/// and numbering label, shades them via <see cref="SpanShader"/> and <see cref="NumberingShader"/>,
/// then renders the shaded twin and reads each marker's regions back by colour.
/// </summary>
internal sealed class DocxRevisionGeometryExtractor
{
    private readonly IDocxToPdfConverter _converter;
    private readonly ITempFileFactory _tempFileFactory;

    public DocxRevisionGeometryExtractor(IDocxToPdfConverter converter, ITempFileFactory tempFileFactory)
    {
        _converter = converter;
        _tempFileFactory = tempFileFactory;
    }

    /// <summary>
    /// Convenience overload: always renders its own clean PDF and never shows comment balloons.
    /// </summary>
    internal SideGeometry Extract(SideProjection projection, string sourcePath, CancellationToken cancellationToken = default) =>
        Extract(projection, sourcePath, renderedPdfPath: null, showComments: false, cancellationToken);

    internal SideGeometry Extract(
        SideProjection projection,
        string sourcePath,
        string? renderedPdfPath,
        bool showComments,
        CancellationToken cancellationToken = default)
    {
        // Lowercased side name, used as the prefix of every temp file name below.
        var side = projection.Side.ToString().ToLowerInvariant();
        cancellationToken.ThrowIfCancellationRequested();

        // Reuse a clean PDF the caller already rendered; otherwise render one here.
        var cleanPdf = renderedPdfPath;
        if (cleanPdf is null)
        {
            cleanPdf = (string)_tempFileFactory.FromFileName(side + "-clean.pdf").FilePath;
            ConvertToPdf(sourcePath, cleanPdf, showComments, cancellationToken);
        }
        // The colours collected here are reserved, so no marker can coincide with ink the document
        // already draws.
        var (pageCount, renderedColors) = ReadSurface(cleanPdf);

        // One shared counter serves every map below, so no two items in runMarks, matchMarks,
        // paraMarks, cellMarks or the label colour share a colour.
        var markers = new FreshMarkers(renderedColors);

        var runMarks = new Dictionary<ProjectedSpan, Color>();
        // Zero-length and numbering spans get no run colour; numbering is coloured in the label
        // pass instead. TryAdd keeps the first colour if an equal span repeats.
        foreach (var r in projection.Spans.Where(s => s.End > s.Start && !s.IsNumber))
        {
            runMarks.TryAdd(r, markers.Next());
        }

        // Distinct is needed because ToDictionary throws on a repeated key; whitespace-only match
        // spans are left out.
        var matchMarks = projection.MatchSpans
            .Where(r => r.End > r.Start && !r.IsWhitespace)
            .Distinct()
            .ToDictionary(r => r, _ => markers.Next());

        // A span present in both runMarks and matchMarks would make this ToDictionary throw.
        var allMarks = runMarks.Concat(matchMarks)
            .ToDictionary(kv => kv.Key, kv => kv.Value);
        // Paragraph ids must be unique here, or ToDictionary throws.
        var paraMarks = projection.Paragraphs.ToDictionary(p => p.ParaId, _ => markers.Next());

        // Table cells: each cell paragraph gets its own mark so cells can be bounded individually.
        var cellMarks = projection.TableRegions
            .SelectMany(r => r.CellParaIds)
            .Distinct()
            .ToDictionary(id => id, _ => markers.Next());

        var shadedPath = (string)_tempFileFactory.FromFileName(side + "-shaded.docx").FilePath;
        var shadedPdfPath = (string)_tempFileFactory.FromFileName(side + "-shaded.pdf").FilePath;
        var numberingPath = sourcePath;
        // With a runner split, the source is rewritten first and shading works on that copy;
        // otherwise the source itself is shaded.
        if (projection.RunnerSplit is { } runnerSplit)
        {
            numberingPath = (string)_tempFileFactory.FromFileName(side + "-runners-split.docx").FilePath;
            RunnerSplitter.Write(sourcePath, runnerSplit, numberingPath);
        }
        SpanShader.Shade(numberingPath, allMarks.Keys, span => ToHex(allMarks[span]), shadedPath,
            paraMarks.ToDictionary(kv => kv.Key, kv => ToHex(kv.Value)),
            cellMarks.ToDictionary(kv => kv.Key, kv => ToHex(kv.Value)));

        // Numbering labels share a single marker colour, shaded in a second pass.
        var numberSpans = projection.Spans.Where(s => s.IsNumber).ToArray();
        // A colour is minted only when numbering spans exist, so the counter does not advance
        // otherwise.
        Color? labelColor = numberSpans.Length == 0 ? null : markers.Next();
        if (labelColor is { } numberColor)
        {
            var atNum = (string)_tempFileFactory.FromFileName(side + "-shaded-labels.docx").FilePath;
            NumberingShader.Shade(shadedPath, ToHex(numberColor), atNum);
            // The render below then uses the label-shaded copy instead of the first shaded file.
            shadedPath = atNum;
        }
        ConvertToPdf(shadedPath, shadedPdfPath, showComments, cancellationToken);

        using var doc = PDFiumDocument.Load(shadedPdfPath);
        // IsClear limits the layout to opaque colours this counter handed out, so leftover
        // document colours are ignored.
        var layout = DocxLayout.From(doc, markers.IsClear, allMarks.Values);

        // Spans holding an object replacement character also get their path outlines read.
        var outlines = ObjectOutlines.Read(doc,
            allMarks.Where(kv => kv.Key.Text.Contains('\uFFFC')).Select(kv => kv.Value));

        // A paragraph whose colour never appears in the render gets the default region.
        var byPara = paraMarks.ToDictionary(kv => kv.Key, kv => layout.GetRegionOrDefault(TokenId.From(kv.Value)));
        // The single label region is divided among the numbering spans, with the paragraph regions
        // as a guide.
        var numberRegions = labelColor is { } labelMark
            ? NumberingShader.Assign(numberSpans, layout.GetRegionOrDefault(TokenId.From(labelMark)), byPara)
            : new Dictionary<ProjectedSpan, ImmutableList<SimpleRegion>>();
        var textRegions = new Dictionary<ProjectedSpan, ImmutableList<SimpleRegion>>();
        // A span with a run colour takes its painted region plus any object outline. A numbering
        // span takes its assigned label region. Any other span gets no entry.
        foreach (var kv in projection.Spans)
        {
            if (runMarks.TryGetValue(kv, out var mark))
            {
                textRegions.TryAdd(kv, ObjectOutlines.Merge(
                    layout.GetRegionOrDefault(TokenId.From(mark)), outlines.GetValueOrDefault(mark)));
            }
            else if (numberRegions.TryGetValue(kv, out var numberRegion))
            {
                textRegions.TryAdd(kv, numberRegion);
            }
        }
        // Table scopes: union their cell contours.
        var cellParaRegions = cellMarks.ToDictionary(kv => kv.Key, kv => layout.GetRegionOrDefault(TokenId.From(kv.Value)));
        // Every id in CellParaIds was added to cellMarks, so the indexer always finds it. TryAdd
        // leaves a table span's earlier text region in place.
        foreach (var region in projection.TableRegions)
        {
            textRegions.TryAdd(region.Span,
                region.CellParaIds.SelectMany(id => cellParaRegions[id]).AsImmutableList());
        }
        // A fresh counter restarts at 1 over the same reserved set. Comment colours may repeat
        // text colours, but they are painted into a separate comments docx and rendered on their
        // own.
        var commentMarkers = new FreshMarkers(renderedColors);
        IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> commentRegions =
            CommentGeometryExtractor.Measure(
                sourcePath,
                projection.CommentAnchors,
                commentMarkers.Next,
                commentMarkers.IsClear,
                (string)_tempFileFactory.FromFileName(side + "-comments.docx").FilePath,
                ShadedRender);

        // Match regions are combined with object outlines in the same way as text spans.
        var matchRegions = matchMarks.ToDictionary(kv => kv.Key, kv => ObjectOutlines.Merge(
            layout.GetRegionOrDefault(TokenId.From(kv.Value)), outlines.GetValueOrDefault(kv.Value)));
        return new SideGeometry(projection.Side, cleanPdf, shadedPdfPath, textRegions, byPara, pageCount,
            layout.PageCount)
        {
            CommentRegions = commentRegions,
            MatchRegions = matchRegions,
            CellRegions = cellParaRegions,
        };

        // Rendering callback for the comment pass, using this side's comment setting and
        // cancellation token.
        string ShadedRender(string docx)
        {
            var pdf = (string)_tempFileFactory.FromFileName(side + "-comments.pdf").FilePath;
            ConvertToPdf(docx, pdf, showComments, cancellationToken);
            return pdf;
        }
    }

    private void ConvertToPdf(string docxPath, string pdfPath, bool showComments, CancellationToken cancellationToken)
    {
        // Checked before each conversion, so a cancelled extraction stops between renders.
        cancellationToken.ThrowIfCancellationRequested();
        // showComments: render the comment balloons into this side's PDF.
        _converter.ConvertFileToPdf(
            docxPath,
            pdfPath,
            redlineSettings: null,
            showComments: showComments,
            pagesCount: 0,
            cancellationToken: cancellationToken,
            commentDisplayHint: PdfCommentDisplayHint.Default
        );
    }

    /// <summary>
    /// Reads the page count and the 24-bit colour of every path fill and stroke in a rendered PDF.
    /// </summary>
    private static (int PageCount, HashSet<int> Colors) ReadSurface(string pdf)
    {
        using var doc = PDFiumDocument.Load(pdf);
        var colors = new HashSet<int>();
        foreach (var page in doc.Pages)
        {
            foreach (var obj in page.Content.PathObjects)
            {
                foreach (var c in new[] { obj.Path.Fill?.Color, obj.Path.Stroke?.Color })
                {
                    if (c is { } v)
                    {
                        // The mask drops alpha, so colours are compared on RGB alone, matching
                        // FreshMarkers.
                        colors.Add(v.ToArgb() & 0xFFFFFF);
                    }
                }
            }
        }
        // The clean page count is returned alongside the shaded render's count, so both can be
        // kept in SideGeometry.
        return (doc.Pages.Count, colors);
    }

    /// <summary>
    /// Six uppercase hex digits of the RGB value, e.g. a marker of value 0x00012C gives "00012C".
    /// </summary>
    private static string ToHex(System.Drawing.Color c) =>
        (c.ToArgb() & 0xFFFFFF).ToString("X6", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Hands out marker colours the clean render did not already use. Colours are compared on their
    /// 24-bit value (<c>ToArgb() &amp; 0xFFFFFF</c>); only opaque colours handed out here count as markers.
    /// </summary>
    private sealed class FreshMarkers
    {
        /// <summary>
        /// Colours taken from the clean render; Next never returns one of these.
        /// </summary>
        private readonly HashSet<int> Reserved;
        /// <summary>
        /// Every value handed out, checked later by IsClear.
        /// </summary>
        private readonly HashSet<int> Used = new();
        /// <summary>
        /// Starting at 1 means pure black (0) is never used as a marker.
        /// </summary>
        private int _next = 1;

        public FreshMarkers(HashSet<int> reserved) => Reserved = reserved;

        public System.Drawing.Color Next()
        {
            // Skips reserved values, e.g. with 1 and 2 reserved, the first call returns 3 and
            // leaves _next at 4.
            while (Reserved.Contains(_next))
            {
                _next++;
            }
            Used.Add(_next);
            // OR-ing in 0xFF000000 makes the marker fully opaque, which IsClear requires.
            return System.Drawing.Color.FromArgb(unchecked((int)0xFF000000) | _next++);
        }

        /// <summary>
        /// Accepts only opaque colours whose RGB value this instance handed out; translucent or
        /// foreign colours are rejected.
        /// </summary>
        public bool IsClear(System.Drawing.Color offered) =>
            offered.A == 255 && Used.Contains(offered.ToArgb() & 0xFFFFFF);
    }
}
