using System.Collections.Immutable;

namespace Lornetec.Docx.Layout.Model
{
    // ============================================================================
    // Support elements: EqArray and BorderBox flags
    // ============================================================================

    /// <summary>
    /// Row-spacing rule for an <see cref="MathEqArray"/>: the rule, its
    /// value and a control size in points.
    /// </summary>
    internal sealed record MathRowSpacing(
        int Rule,
        int Value,
        double ControlSizePoints);

    /// <summary>
    /// Multi-row equation block. Each element of <see cref="Rows"/> is
    /// one row.
    /// </summary>
    internal sealed record MathEqArray(
        IReadOnlyList<MathArgument> Rows,
        MathRowSpacing? RowSpacing = null) : MathNode
    {
    }

    // ----------------------------------------------------------------
    // BorderBox flags
    // ----------------------------------------------------------------

    /// <summary>
    /// Four per-side "hide" bits plus four strike-through triggers for
    /// a border box.
    /// </summary>
    /// <param name="HideTop"><c>m:hideTop</c>: do not draw the top side border.</param>
    /// <param name="HideBottom"><c>m:hideBot</c>: do not draw the bottom side border.</param>
    /// <param name="HideLeft"><c>m:hideLeft</c>: do not draw the left side border.</param>
    /// <param name="HideRight"><c>m:hideRight</c>: do not draw the right side border.</param>
    /// <param name="StrikeH"><c>m:strikeH</c>: horizontal strike through content center.</param>
    /// <param name="StrikeV"><c>m:strikeV</c>: vertical strike through content center.</param>
    /// <param name="StrikeBLTR">
    /// <c>m:strikeBLTR</c>: diagonal strike from the bottom-left of the
    /// content box to the top-right.
    /// </param>
    /// <param name="StrikeTLBR">
    /// <c>m:strikeTLBR</c>: diagonal strike from the top-left of the
    /// content box to the bottom-right.
    /// </param>
    internal readonly record struct MathBorderBoxFlags(
        bool HideTop,
        bool HideBottom,
        bool HideLeft,
        bool HideRight,
        bool StrikeH,
        bool StrikeV,
        bool StrikeBLTR,
        bool StrikeTLBR);

    // ============================================================================
    // OMath + OMath para containers
    // ============================================================================

    /// <summary>
    /// One inline equation: an <c>m:oMath</c> element carrying its own
    /// sequence of MathNode children and an optional run-properties
    /// bundle for the default font styling.
    /// </summary>
    internal sealed record OMathModel(
        IReadOnlyList<MathNode> Children) : Inline
    {
        /// <summary>
        /// Declared outside the positional parameters, so it is absent from the constructor and
        /// Deconstruct and can be set only by an object initializer or a with-expression. It still
        /// takes part in the synthesized record equality and hash code. Null means no
        /// run-properties bundle was supplied. Children is compared with the list's own Equals,
        /// which for ordinary list types is reference identity rather than element by element.
        /// </summary>
        public RunProperties? Style { get; init; }
    }

    /// <summary>
    /// A paragraph consisting of one or more <c>m:oMath</c> equations,
    /// placed at <c>m:oMathPara</c>, with an optional justification and
    /// an optional run-properties bundle.
    /// </summary>
    internal sealed record OMathParaModel(
        IReadOnlyList<OMathModel> Equations,
        MathJustification? Justification) : Inline
    {
        /// <summary>
        /// This works like the OMathModel style: it is init-only and outside the constructor, yet
        /// part of equality. Justification, unlike Style, must be passed positionally even when
        /// null.
        /// </summary>
        public RunProperties? Style { get; init; }
    }
}
