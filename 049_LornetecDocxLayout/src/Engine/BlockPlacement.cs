namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// How a block is (or is not) placed on a page: whether the page it lands on already has content
/// and which footnote reserver applies to it. <see cref="Unpaginated"/> is the no-pagination variant
/// for laying a block out outside the pagination loop — in tables and anchors.
/// Every consumer wants the same bundle, so callers name the intent rather than pass two flags.
/// </summary>
internal readonly record struct BlockPlacement(bool PageHasContent, FootnoteReserver Footnotes)
{
    /// <summary>
    /// For laying a block out outside the pagination loop — in tables and anchors — with no page to
    /// coexist with, so no footnote reservation applies; forced breaks count as line breaks.
    /// </summary>
    public static readonly BlockPlacement Unpaginated =
        new(PageHasContent: false, Footnotes: null!) { ForcedBreaksAreLineBreaks = true };

    /// <summary>Spacing-after carried over from the preceding block.</summary>
    public double PrecedingSpaceAfter { get; init; }

    /// <summary>
    /// Null when no floating objects affect this block's wrap; otherwise it supplies the float
    /// context that lines are wrapped around.
    /// </summary>
    public FloatWrapContext? Wrap { get; init; }

    /// <summary>
    /// Charges this block's first body line its full line advance rather than the clamped remaining
    /// space.
    /// </summary>
    public bool ChargeFullLineAdvance { get; init; }

    /// <summary>
    /// This block is the content's first on its own container page, such as the top of a table-cell
    /// page.
    /// </summary>
    public bool ContainerTop { get; init; }

    /// <summary>
    /// The container this block is placed in already holds content above it, as when an anchor
    /// stacks under its predecessor.
    /// </summary>
    public bool ContainerHasContent { get; init; }

    /// <summary>How spacing-before is treated while the block is still at its page's body top.</summary>
    public PageTopSpacingBefore SpacingBeforeAtPageTop { get; init; }

    /// <summary>Sizes an empty whitespace line from its paragraph mark.</summary>
    public bool SizeWhitespaceLineFromMark { get; init; }

    /// <summary>The top of the anchoring box, when the layout is anchor-driven.</summary>
    public double? AnchorBoxTop { get; init; }

    /// <summary>Number of keep-with-next tail lines retreated ahead of this block.</summary>
    public int KeepRetreatTailLines { get; init; }

    /// <summary>A column-balancing cap is in force for this placement.</summary>
    public bool BalancingCapActive { get; init; }

    /// <summary>Keeps a keep-coupled group's heads in their current column.</summary>
    public bool KeepGroupHeadsColumn { get; init; }

    /// <summary>
    /// Forced column/page-break lines are treated as plain line breaks that do not charge trailing
    /// paragraph spacing.
    /// </summary>
    public bool ForcedBreaksAreLineBreaks { get; init; }
}
