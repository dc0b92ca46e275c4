using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

// Bottom fit judgment for one pagination pass. In HtmlCssPrint, wrapped block content may overhang the page-box
// bottom edge rather than moving to the next page, so `Fits` answers whether WordPrintLayout's reflow condition is
// met, while `MayOverhang` is true only for an html2pdf-shaped exclusive boundary crossing that can still be recovered
// by an explicit block overhang slack (see HtmlCssPrint.cs).
internal readonly record struct PageBottomFit(ParagraphModel Paragraph, BlockPlacement Placement,
    LayoutCompatibility Compatibility, bool ForcedBreaksAreLineBreaks)
{
    internal readonly record struct Verdict(bool Fits, bool MayOverhang);

    // Judges one line unit against the content-area bottom. PDFC's physical stop is a paragraph's final line box
    // (trailing spacing is suppressed there), while keepWithNext reserves are charged with paragraph trailing
    // spacing. White Box: WordPrintLayout tail-break probe (paragraph-final marker artifacts).
    internal Verdict Judge(in ParagraphBlockLayout.LineUnit unit, double limit, bool isParagraphFinalLine,
        bool isFragmentFirstLine, double spacingBeforeCharged, FootnoteReserver? reserver,
        IReadOnlyList<(int ContainerIndex, int FootnoteId)> newRefs)
    {
        // Without the full-line charge only the fit height is counted. With it, a paragraph-final
        // line also pays its effective spacing-after.
        var lineAdvance = Placement.ChargeFullLineAdvance ? unit.Box.Height : unit.Box.FitHeight;
        // White Box: PdfCanvasProcessor.LineBoxHeight() - the paragraph's final line needs paragraph space after.
        if (Placement.ChargeFullLineAdvance && isParagraphFinalLine)
            lineAdvance += ParagraphSpacingMetrics.EffectiveSpacingAfter(Paragraph.Properties,
                Compatibility.HtmlParagraphAutoSpacing);
        // The footnote limit check runs only when footnotes already exist on the page or this line
        // adds references, and only when the full advance is not already charged.
        var newFootnote = Compatibility.FootnoteLimitChargesFullAdvance && !Placement.ChargeFullLineAdvance &&
                          reserver is not null && (!reserver.IsEmpty || newRefs.Count > 0);
        if (newFootnote)
        {
            // An htmlCss paragraph-final line charges its paragraph spacing-after toward the footnote-reserved limit
            // too. White Box: PdfCanvasProcessor.LineBoxHeight() plus fnMb using marginBottom() = spacing-after.
            var includesSpacingAfter = isParagraphFinalLine ||
                                       !ForcedBreaksAreLineBreaks &&
                                       unit.Line.ForcedBreakKind == BreakKind.Page;
            var projectedHeight = unit.Box.Height + (includesSpacingAfter
                ? ParagraphSpacingMetrics.EffectiveSpacingAfter(Paragraph.Properties,
                    Compatibility.HtmlParagraphAutoSpacing)
                : 0);
            // The advance never shrinks here: the larger of the existing charge and the projected
            // box plus spacing wins.
            lineAdvance = Math.Max(lineAdvance, projectedHeight);
        }
        // The margin-overhang slack is the PDFC-shaped "touches the bottom edge belongs to the overflow row"
        // boundary: the content-area bottom edge blimit is exclusive, so a line's physical row crossing it is
        // judged as overhang rather than a strict-layout overflow (see HtmlCssPrint.cs).
        var fits = unit.Top + lineAdvance <= limit + PaginationTolerance.Tolerance;
        var mayOverhang = false;
        if (!ForcedBreaksAreLineBreaks &&
            unit.Line.ForcedBreakKind is BreakKind.Page or BreakKind.Column)
            // PDFC PdfCanvasProcessor.LineBoxHeight() gives page/column marker boxes height zero. Probe
            // them at the artifact's vertical slot after the real wrapped line above, or at the current start when
            // the marker itself is the first line of a paragraph fragment. Do not apply this to
            // ForcedBreaksAreLineBreaks line-break dialects: their text-only <br> remains one Wordprint flow line.
            if (!newFootnote || unit.Line.ForcedBreakKind != BreakKind.Page)
            {
                // Only empty marker lines get the overhang probe. A page break that ends its
                // paragraph is excluded.
                if (ParagraphBlockLayout.IsEmptyMarkerLine(unit.Line))
                {
                    if (unit.Line.ForcedBreakKind != BreakKind.Page || !unit.Line.BreakIsParagraphFinal)
                    {
                        // On a fragment's first line the marker is probed above the spacing-before
                        // already charged, at the fragment's start.
                        var markerArtifactTop = isFragmentFirstLine ? unit.Top - spacingBeforeCharged : unit.Top;
                        mayOverhang = Compatibility.BareBreakMarkerAlwaysFires ||
                                      markerArtifactTop <= limit + PaginationTolerance.Tolerance;
                    }
                }
            }
        // An empty marker line of a section-mark paragraph may always overhang.
        return new Verdict(fits, mayOverhang || (Paragraph.IsSectionMark &&
                                                ParagraphBlockLayout.IsEmptyMarkerLine(unit.Line)));
    }
}
