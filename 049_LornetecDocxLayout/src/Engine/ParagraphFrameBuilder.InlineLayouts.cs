using System.Linq;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Wraps a paragraph's materialized fragments into a <see cref="LayoutFrame"/>
/// of <see cref="LayoutLine"/>s. Contains the frame builder plus the per-
/// fragment-type layout wrappers (<see cref="ImageLayout"/>, <see cref="RunLayout"/>,
/// <see cref="TextBoxLayout"/>, <see cref="ShapeLayout"/>, <see cref="MathZoneLayout"/>);
/// each wrapper pairs a source fragment with its computed x/width.
/// </summary>
internal static partial class ParagraphFrameBuilder
{
    /// <summary>
    /// A floating text-box source paired with its computed box and measured
    /// inner-content height. <see cref="AlignShift"/> is the horizontal
    /// shift (points, &gt;= 0) applied when <see cref="TextBoxLayout.TextBox"/>'s
    /// <c>TextAlignment</c> is centre or right and its natural content
    /// width is narrower than its outer box. 0 for left / justify text.
    /// </summary>
    internal readonly record struct TextBoxLayout(
        InlineTextBoxModel TextBox, double X, double Width,
        double Height)
    {
        /// <summary>
        /// Horizontal offset added to the inner content, never to X, so the outer box keeps its
        /// computed position; stays 0 unless centre or right alignment leaves slack.
        /// </summary>
        public double AlignShift { get; init; }

        /// <summary>
        /// Measured height of the laid-out inner content, kept apart from Height, which is the
        /// outer box.
        /// </summary>
        public double ContentHeight { get; init; }
    }

    /// <summary>
    /// An inline vector-drawing source paired with its content width. 
    /// <see cref="AlignShift"/> has the same meaning as 
    /// <see cref="TextBoxLayout.AlignShift"/>.
    /// </summary>
    internal readonly record struct ShapeLayout(
        InlineShapeModel Shape, double X, double Width,
        double Height)
    {
        /// <summary>
        /// Defaults to 0 through the init accessor, so a drawing built without it renders at X with
        /// no shift.
        /// </summary>
        public double AlignShift { get; init; }
    }

    /// <summary>
    /// An inline math fragment paired with its position and resolved body
    /// style.
    /// </summary>
    internal readonly record struct MathZoneLayout(
        MathLayout.MathFragment Fragment, double X,
        double Width, RunProperties Style);

    /// <summary>
    /// A source <see cref="LayoutFragment"/> paired with the horizontal
    /// position and advance width assigned to it during paragraph wrapping.
    /// <see cref="NominalFontSize"/> is the author's requested size.
    /// <see cref="SpaceExpansion"/> is the per-space extra advance applied
    /// by justify alignment (0 for other alignments).
    /// </summary>
    internal sealed record RunLayout(
        string Text,
        double X,
        double Width,
        RunProperties Style,
        ResolvedFont Font,
        int? FootnoteId = null,
        int? FootnoteNumber = null)
    {
        /// <summary>
        /// Author-requested size; defaults to the style's font size.
        /// </summary>
        public double NominalFontSize { get; init; } = Style.FontSize;

        /// <summary>
        /// Added once per space on top of the shaped advance; for example three spaces with 1.5 pt
        /// each widen the run by 4.5 pt. Left at 0, justified lines render short of the right
        /// margin.
        /// </summary>
        public double SpaceExpansion { get; init; }

        /// <summary>
        /// Inline nesting depth: 0 = document body, 1 = direct child of
        /// <c>&lt;content&gt;</c>, 2 = child of a level-1 inline, etc. Used
        /// by the renderer to drop the top-level strike-through on runs
        /// that live inside a declared-deleted <c>&lt;textbox&gt;</c> /
        /// <c>&lt;shape&gt;</c> wrapper, where the wrapper owns the line.
        /// </summary>
        public byte Level { get; init; }

        /// <summary>
        /// <c>true</c> when the run carries an <c>ins</c> / <c>del</c>
        /// <c>w:id</c> on its inner <c>&lt;rPr&gt;</c>. Distinguishes a
        /// genuinely-broken-up run from one whose inherit chain just
        /// cascaded typography through without any real revision.
        /// </summary>
        public bool HasRevision { get; init; }

        /// <summary>The font metrics of the run's text; the run frame's measured box is taken from them.</summary>
        public FontMetrics Metrics { get; init; }

        /// <summary>The (id, number) of a footnote reference run, else null.</summary>
        public (int, int)? FootnoteRef =>
            FootnoteId is { } id && FootnoteNumber is { } number ? (id, number) : null;
    }
}
