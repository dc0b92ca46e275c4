using Lornetec.Docx.Layout.Engine.MathLayout;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    internal sealed partial class ParagraphLineBreaker
    {
        /// <summary>
        /// Ordinary tab token. The optional run style, font and metrics describe the run the tab
        /// sits in; all three default to null when no run context is supplied.
        /// </summary>
        private sealed record TabToken
        (
            RunProperties? TabRunStyle = null,
            ResolvedFont? TabRunFont = null,
            FontMetrics? TabRunMetrics = null
        ) : Token
        {
            public override TokenClassKind Class => TokenClassKind.TabStop;
        }

        /// <summary>
        /// Absolute-position tab &lt;w:ptab&gt; token. Carries the
        /// relative-to / alignment / leader settings and the active run's font
        /// metrics.
        /// </summary>
        private sealed record PositionalTabToken
        (
            PositionalTabBase RelativeTo,
            TabAlignment Alignment,
            TabLeader Leader,
            RunProperties? TabRunStyle = null,
            ResolvedFont? TabRunFont = null,
            FontMetrics? TabRunMetrics = null
        ) : Token
        {
            /// <summary>
            /// Shares the TabStop class with ordinary tabs, so the line breaker applies the same
            /// class-based rules to both kinds of tab.
            /// </summary>
            public override TokenClassKind Class => TokenClassKind.TabStop;
        }

        /// <summary>
        /// Line-break marker. Carries the break kind, the metrics of the run
        /// it sits in and its clear mode.
        /// </summary>
        private sealed partial record BreakToken
        (
            BreakKind Kind,
            FontMetrics? RunMetrics,
            BreakClear Clear = BreakClear.None
        ) : Token
        {
            /// <summary>
            /// Classed as HardBreak rather than inline content, which sets it apart from tabs and
            /// inline objects.
            /// </summary>
            public override TokenClassKind Class => TokenClassKind.HardBreak;
        }

        /// <summary>
        /// An OMML math zone (<c>m:oMath</c> / <c>m:oMathPara</c>) carried as
        /// one indivisible inline token. The laid-out
        /// <see cref="MathLayout.MathFragment"/>'s width sizes its advance.
        /// </summary>
        private sealed record MathZoneToken
        (
            MathFragment Fragment,
            double WidthPoints,
            RunProperties Style
        ) : Token
        {
            public override TokenClassKind Class => TokenClassKind.InlineContent;

            /// <summary>
            /// The math zone's advance is exactly its laid-out width, so the line breaker places it
            /// as one unit and never splits it across lines.
            /// </summary>
            public override double Advance => WidthPoints;
        }

        private sealed partial record InlineObjectToken : Token;
    }
}
