using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    internal sealed partial class ParagraphLineBreaker
    {
        // Break token: the break's kind, the metrics of the line it ends and its clear mode.
        private sealed partial record BreakToken(BreakKind Kind, FontMetrics? LineMetrics, BreakClear Clear) : ClassifiedToken;

        // Zero-advance token for an anchored object.
        private sealed record FloatToken(AnchoredObject Object) : ClassifiedToken
        {
            /// <summary>
            /// Occupies a token position without advancing the pen, so anchoring does not change
            /// line width.
            /// </summary>
            public override LineBreakClass Class => LineBreakClass.ZeroAdvance;
        }

        // Zero-advance marker carrying a numbering label's alignment and width.
        private sealed record LabelAlignToken(NumberAlignment Alignment, double LabelWidth) : ClassifiedToken
        {
            /// <summary>
            /// Reports no advance of its own; the label width travels as data rather than as
            /// measured advance.
            /// </summary>
            public override LineBreakClass Class => LineBreakClass.ZeroAdvance;
        }

        // A slice of run text with the style and metrics size it is shaped at.
        private readonly record struct CasePiece(string Text, RunProperties ShapeStyle, double MetricsFontSize);
    }
}
