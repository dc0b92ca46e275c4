using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Whether a flowed block contributes a frame to its story: a paragraph always
/// keeps its frame, even when it is height-collapsed to zero — its inline
/// frames carry the text↔page mapping (its lines' geometry). Another block kind
/// contributes a frame only when it has height.
/// </summary>
internal static class BlockFrameEmission
{
    /// <summary>
    /// A zero-height paragraph is still emitted, because its lines carry the text-to-page mapping.
    /// </summary>
    public static bool ShouldEmit(DocumentBlock block, BlockFrame frame) =>
        block is ParagraphModel || frame.Bounds.Height > 0;
}
