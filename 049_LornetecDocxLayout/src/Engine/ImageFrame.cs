/*
 * Holds an image placed at layout bounds, with optional drawing properties and a revision flag.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal sealed record ImageFrame(
    int ImageIndex,
    LayoutRect Bounds,
    ImageRef Image,
    DrawingImageProperties? Drawing)
{
    private readonly LayoutRect? _contentBounds;

    public LayoutRect ContentBounds
    {
        // When no content bounds were set, the outer Bounds serve instead.
        get => _contentBounds ?? Bounds;
        init => _contentBounds = value;
    }

    internal bool HasRevision { get; init; }
}
