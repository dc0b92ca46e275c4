/*
 * Records for laid-out inline text boxes and inline shapes, plus footnote entries. Each inline
 * frame holds its outer bounds, nested block frames and a revision flag, and keeps a separate
 * content area only when one is set at initialization.
 */
#nullable enable
namespace Lornetec.Docx.Layout.Engine;

internal sealed record InlineTextBoxFrame(
    int TextBoxIndex,
    Model.LayoutRect Bounds,
    Model.AnchoredTextBoxContent Content,
    string SourcePath)
{
    /// <summary>
    /// Stays null unless an initializer sets ContentBounds, which is how the getter tells "not set"
    /// from an explicit value.
    /// </summary>
    private readonly Model.LayoutRect? contentBoundsValue;

    public IReadOnlyList<BlockFrame> Children { get; init; } = Array.Empty<BlockFrame>();

    public Model.LayoutRect ContentBounds
    {
        // Without an explicit content rectangle, the frame's own Bounds is returned, so callers
        // always get a rectangle.
        get => contentBoundsValue ?? Bounds;
        init => contentBoundsValue = value;
    }

    internal bool HasRevision { get; init; }
}

internal sealed record InlineShapeFrame(
    int ShapeIndex,
    Model.LayoutRect Bounds,
    Model.AnchoredObjectContent Content,
    string SourcePath)
{
    private readonly Model.LayoutRect? contentBoundsValue;

    public IReadOnlyList<BlockFrame> Children { get; init; } = Array.Empty<BlockFrame>();

    /// <summary>
    /// Kept apart from Children, so a shape can carry both block content and group children.
    /// </summary>
    public IReadOnlyList<GroupChildFrame> GroupChildren { get; init; } = Array.Empty<GroupChildFrame>();

    public Model.LayoutRect ContentBounds
    {
        get => contentBoundsValue ?? Bounds;
        init => contentBoundsValue = value;
    }

    internal bool HasRevision { get; init; }
}

public sealed record FootnoteEntryFrame(
    Model.NoteModel Note,
    int NoteId,
    int Number,
    Model.LayoutRect Bounds,
    IReadOnlyList<BlockFrame> Blocks);
