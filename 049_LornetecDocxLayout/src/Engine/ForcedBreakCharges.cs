using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

// The two charges the page engine owes for a paragraph whose chosen
// lines end in a forced break: whether the spacing-before moves to the
// destination column, and where the source column's content ends.
internal static class ForcedBreakCharges
{
    internal static Charges Resolve(
        BreakKind? forcedBreak,
        IReadOnlyList<ParagraphBlockLayout.PlacedLine> chosen,
        bool chargedSpacingBefore,
        bool sectionMarkException,
        double bandY,
        LayoutCompatibility compatibility)
    {
        // A lone empty marker line of a column break, or of a page break
        // that is not the paragraph's own final break, moves the
        // spacing-before to the destination — except where the break
        // belongs to the section end.
        var columnMove = forcedBreak == BreakKind.Column
            && chargedSpacingBefore
            && chosen.Count == 1
            && ParagraphBlockLayout.IsEmptyMarkerLine(chosen[0].Unit.Line);
        // A page break moves the spacing only when its marker line is not the paragraph's final
        // break.
        var pageMove = forcedBreak == BreakKind.Page
            && chargedSpacingBefore
            && chosen.Count == 1
            && ParagraphBlockLayout.IsEmptyMarkerLine(chosen[0].Unit.Line)
            && !chosen[0].Unit.Line.BreakIsParagraphFinal;
        // The section-end exception overrides both moves.
        var spacingMoves = (columnMove || pageMove) && !sectionMarkException;

        // Under the compatibility setting a lone leading marker line
        // charges its own height to the source column.
        var markerChargesSource = compatibility.LeadingBreakMarkerChargesSourceColumn
            && chosen.Count == 1
            && ParagraphBlockLayout.IsEmptyMarkerLine(chosen[0].Unit.Line);

        // A column break whose last chosen line is the empty marker line
        // ends the source column's content at that line.
        double? sourceContentBottomY = null;
        // chosen must not be empty here, since chosen[^1] is read.
        if (forcedBreak == BreakKind.Column
            && ParagraphBlockLayout.IsEmptyMarkerLine(chosen[^1].Unit.Line))
        {
            var held = chosen[^1];
            // When the spacing moved, the source column ends at the band top rather than at the
            // marker line; e.g. with bandY 100, held.Top 112 and a 14 point marker box charged to
            // the source, this gives 114.
            sourceContentBottomY = (columnMove ? bandY : held.Top)
                + (markerChargesSource
                    ? held.Unit.Box.Height
                    : 0.0);
        }

        return new Charges(
            SpacingBeforeMovesToDestination: spacingMoves,
            SourceContentBottomY: sourceContentBottomY);
    }

    // SpacingBeforeMovesToDestination: spacing-before leaves the
    // source column's charge (the broken marker empty line renders
    // there), so the placement below must not also charge it to the
    // source band's Y.
    // SourceContentBottomY: the Y the CURRENT column's content
    // actually ends at, past the last broken line the caller just
    // placed, for the strategy's atAvail closure — null when no
    // forced marker-line column break held the last own line (the
    // closure then judges the band bottom as before).
    internal readonly record struct Charges(
        bool SpacingBeforeMovesToDestination,
        double? SourceContentBottomY);
}
