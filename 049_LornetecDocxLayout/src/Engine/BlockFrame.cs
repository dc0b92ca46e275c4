using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>A laid-out block: line boxes inside the block rect.</summary>
public record BlockFrame(
    DocumentBlock Source,
    LayoutRect Bounds,
    IReadOnlyList<LineFrame> Lines)
{
    /// <summary>
    /// An area frame (header, footer, footnote area) gathers the lines of its own content and has
    /// no single source block.
    /// </summary>
    protected BlockFrame(LayoutRect Bounds, IReadOnlyList<LineFrame> Lines)
        : this(null!, Bounds, Lines)
    {
    }
}
