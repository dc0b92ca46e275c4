using Lornetec.Docx.Layout.Engine.MathLayout;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    /// <summary>
    /// How a positional tab relates to the pen: ahead of it, level with it (a break depends on what
    /// follows), or already behind it.
    /// </summary>
    internal enum PositionalTabFit
    {
        Fits,
        Marginal,
        Overflows,
    }

    internal sealed partial class ParagraphLineBreaker
    {
        /// <summary>
        /// One unit of the paragraph's flat item list. The breaker walks the list with
        /// <c>_pos</c>; an item it splits is replaced in place and journaled in <c>_itemEdits</c>.
        /// </summary>
        private abstract record LineItem;

        /// <summary>
        /// A wrap unit of run text (a word piece or a whitespace chunk) measured in its font.
        /// <see cref="BreakBefore"/> marks a break opportunity inside a word (after a dash, or
        /// between East Asian characters); <see cref="HyphenAt"/> is the text offset of a soft
        /// hyphen that follows the unit.
        /// </summary>
        private sealed record TextItem(
            string Text,
            double Width,
            RunProperties Properties,
            FontMetrics Metrics,
            ResolvedFont Font,
            double FontSize,
            bool IsSpace) : LineItem
        {
            public bool BreakBefore { get; init; }
            public int? HyphenAt { get; init; }
            public byte BidiLevel { get; init; }
            public bool IsRightToLeft { get; init; }
            public bool IsComplexScript { get; init; }
            public bool IsHyphenTail { get; init; }
            public bool CanHyphenate { get; init; } = true;
            public bool IsNumberingLabel { get; init; }
            public int? FootnoteId { get; init; }
            public int? FootnoteNumber { get; init; }
        }

        /// <summary>A forced break (w:br) with the run formatting it sits in and its clear mode.</summary>
        private sealed record BreakItem(BreakKind Kind, RunProperties? Properties, BreakClear Clear) : LineItem;

        /// <summary>A w:tab with the run formatting, font and metrics of the run it sits in.</summary>
        private sealed record TabItem(RunProperties? Properties, ResolvedFont? Font, FontMetrics? Metrics) : LineItem
        {
            /// <summary>The run formatting a line ended at this tab takes its height from.</summary>
            public RunProperties? Style => Properties;
        }

        /// <summary>A w:ptab: an absolute tab relative to the margin or the indent.</summary>
        private sealed record PositionalTabItem(
            TabAlignment Alignment,
            PositionalTabBase RelativeTo,
            TabLeader Leader,
            RunProperties? Properties,
            ResolvedFont? Font,
            FontMetrics? Metrics) : LineItem
        {
            public RunProperties? Style => Properties;
        }

        /// <summary>A zero-width inline (comment anchor, field delimiter) kept in reading order.</summary>
        private sealed record MarkerItem(Inline Marker) : LineItem;

        /// <summary>A centred or right-aligned numbering label of the given total width.</summary>
        private sealed record NumberItem(NumberAlignment Alignment, double Width) : LineItem;

        /// <summary>
        /// An inline object placed as one unit: picture, text box, shape, horizontal rule or math
        /// zone (<see cref="Fragment"/> set).
        /// </summary>
        private sealed record InlineObjectItem(Inline Model, double Width) : LineItem
        {
            public MathFragment? Fragment { get; init; }
            public RunProperties? Style { get; init; }
        }

        /// <summary>An anchored float whose anchor sits at this point of the paragraph.</summary>
        private sealed record FloatingObjectItem(AnchoredObject Object) : LineItem;

        /// <summary>The per-call state of <see cref="NextLine"/>.</summary>
        private struct LineState
        {
            public ParagraphLineBreaker Breaker;
            public LineConstraint Constraint;
            public IReadOnlyList<LineSegment> Segments;
            public int SegmentIndex;
            public List<PlacedFloat>? Floats;
            public LineBuilder Line;
            public bool MovedToNextSegment;
            /// <summary>Parts of this line already finished in earlier segments.</summary>
            public List<LineLayout>? Completed;
        }

        // A slice of run text with the style and metrics size it is shaped at.
        private readonly record struct CasePiece(string Text, RunProperties ShapeStyle, double MetricsFontSize);

        private static bool IsLowerCase(char c) => char.IsLower(c);
    }
}
