using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Per-paragraph layout: the paragraph's inline content is turned into a
/// flat sequence of shaped tokens, which the line-breaker splits into
/// lines.
/// </summary>
internal static partial class ParagraphFrameBuilder
{
    /// <summary>
    /// Line-breaker over a flat token stream. One instance is used per
    /// paragraph.
    /// </summary>
    internal sealed partial class ParagraphLineBreaker
    {
        /// <summary>
        /// One shaped break unit. Its class drives the line-breaker's
        /// accumulation rule (line content vs whitespace).
        /// <see cref="Advance"/> is the token's contribution to the line
        /// width budget.
        /// </summary>
        private abstract partial record Token
        {
            /// <summary>Token's horizontal contribution, points.</summary>
            public virtual double Advance => 0.0;
        }

        /// <summary>
        /// A shaped run of text ready for horizontal placement. Its
        /// advance is <see cref="Width"/> under the resolved font and size.
        /// </summary>
        private sealed record TextToken(
            string Text,
            double Width,
            RunProperties Style,
            FontMetrics Metrics,
            bool IsWhitespace,
            ResolvedFont? Font,
            double NominalFontSize,
            bool CanBreakBefore = true,
            int? FootnoteId = null,
            int? FootnoteNumber = null,
            bool SoftHyphenBefore = false,
            byte Level = 0,
            bool HasRevision = false,
            bool IsNumberingLabel = false,
            bool IsNoBreakHyphen = false,
            bool IsEastAsiaSlot = false,
            bool IsAutoSpace = false,
            string? AsciiFontFamily = null) : Token
        {
            /// <summary>
            /// A whitespace token is classed apart from line content so the breaker can treat it
            /// under the whitespace accumulation rule rather than as text that must fit on the
            /// line; every other text token, including numbering labels and no-break hyphens,
            /// counts as content.
            /// </summary>
            public override TokenClass Class => IsWhitespace
                ? TokenClass.Whitespace : TokenClass.InlineContent;

            /// <summary>
            /// The advance is the shaped width as stored, so whitespace tokens still report their
            /// full width here; only the class tells the breaker to handle them differently.
            /// </summary>
            public override double Advance => Width;
        }

        /// <summary>
        /// Discretionary (optional) hyphen: a zero-advance token that adds
        /// nothing to the line width.
        /// </summary>
        private sealed record SoftHyphenToken : Token
        {
            /// <summary>
            /// The hyphen keeps the base advance of zero, so placing it between two text tokens
            /// never changes the measured width of the line.
            /// </summary>
            public override TokenClass Class => TokenClass.ZeroAdvance;
        }

        /// <summary>
        /// An inline object token. Its advance is the object's width in
        /// points; it always counts as line content.
        /// </summary>
        private sealed partial record ObjectToken(Inline Object, double WidthPoints) : Token
        {
            public override TokenClass Class => TokenClass.InlineContent;

            /// <summary>
            /// The object's width in points is reported unchanged as its advance, so a zero width
            /// gives a token that takes no space yet still counts as content.
            /// </summary>
            public override double Advance => WidthPoints;
        }
    }
}
