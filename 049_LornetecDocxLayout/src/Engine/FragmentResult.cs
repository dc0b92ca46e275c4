/*
 * Carries the result of laying out one block fragment: the outcome, the placed frame, its height
 * and the cursor Y for the next block. When the block did not fit, it also carries the
 * continuation that lays out the rest.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal sealed record FragmentResult(
    FragmentOutcome Outcome,
    BlockFrame? Frame,
    double Height,
    double NextCursorY,
    IBlockLayout? Continuation)
{
    /// <summary>
    /// Shared result for an outcome with no frame, zero height and zero cursor.
    /// </summary>
    public static readonly FragmentResult Empty =
        new(FragmentOutcome.Empty, null, 0, 0, null);

    public static FragmentResult Complete(BlockFrame frame, double height, double nextCursorY)
    {
        return new(FragmentOutcome.Complete, frame, height, nextCursorY, null);
    }

    /// <summary>
    /// Only partial results carry a continuation, and they can also note which break forced the
    /// split.
    /// </summary>
    public static FragmentResult Partial(
        BlockFrame frame, double height, double nextCursorY, IBlockLayout continuation,
        BreakKind? forcedBreak = null)
    {
        return new(FragmentOutcome.Partial, frame, height, nextCursorY, continuation)
        {
            ForcedBreak = forcedBreak,
        };
    }

    public IReadOnlyList<AnchorPlacement> Anchors { get; init; } = Array.Empty<AnchorPlacement>();

    public double TrailingSpaceAfter { get; init; }

    public double? ContentBottomY { get; init; }

    public BreakKind? ForcedBreak { get; init; }
}
