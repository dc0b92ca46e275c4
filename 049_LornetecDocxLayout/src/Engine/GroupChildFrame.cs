using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A laid-out decorative wp:wgp group child. Containers share one level of block frames, with
/// nested containers available for grouped DrawingML text paths.
/// </summary>
/// <param name="Content">The clipped graphic awaiting drawing.</param>
/// <param name="Bounds">Clipped rect that text children are laid out within, also the backdrop.</param>
internal sealed record GroupChildFrame(
    AnchoredObjectContent Content,
    LayoutRect Bounds)
{
    /// <summary>Laid out block frames; non-empty only for container shapes.</summary>
    public IReadOnlyList<BlockFrame> Children { get; init; } = Array.Empty<BlockFrame>();

    /// <summary>
    /// Nested group children; defaults to an empty array rather than null, so callers can enumerate
    /// it without a null check, and a child with nothing nested carries neither these nor Children.
    /// </summary>
    public IReadOnlyList<GroupChildFrame> GroupChildren { get; init; } = Array.Empty<GroupChildFrame>();
}
