using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>A laid-out block: line boxes inside the block rect.</summary>
public record BlockFrame(
    DocumentBlock Source,
    LayoutRect Bounds,
    IReadOnlyList<LineFrame> Lines);
