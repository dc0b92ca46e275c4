
namespace Lornetec.Bind.Text;

/// <summary>
/// Where a carried passage is to be drawn in the new document, or why it could not be placed.
/// </summary>
public abstract record Placement
{
    /// <summary>The passage's drawn boxes on the page where it still occurs.</summary>
    /// <param name="Page">0-based page index.</param>
    /// <param name="Rects">The boxes to draw.</param>
    /// <param name="Quality">How well the passage matched.</param>
    public sealed record Placed(int Page, IReadOnlyList<Quad> Rects, float Quality) : Placement
    {
        // The glyphs the passage covers, where known.
        public IReadOnlyList<GlyphId>? Glyphs { get; init; }
    }

    /// <summary>Not placed; the reason, and a proposed range where there is one.</summary>
    public sealed record NeedsPlacement(PlacementReason Reason, TextRange? Proposed = null) : Placement;
}
