namespace Lornetec.CompareRunner;

/// <summary>
/// View mode of the comparison viewer.
/// </summary>
public enum ViewerViewMode
{
    // Layout of both inputs shown independently
    SideBySide = 0,
    // Layout of only one single input (where applicable)
    SingleDocument = 1,
    // Combines and overlays both inputs into one layout
    Inline = 2,
    // Three-way comparison view
    ThreePane = 3,
    /// <summary>
    /// Values are explicit, continuing after ThreePane. Add new modes after 5 so the existing
    /// numbers keep their meaning.
    /// </summary>
    WorkbookInline = 4,
    SlidesInline = 5,
}
