using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Page geometry of one section: the page bounds, the left edge of the content
/// area (margin plus gutter) and the usable content width.
/// </summary>
internal sealed record SectionGeometry(
    SectionModel Section, 
    PageSetup    Page, 
    LayoutRect   PageBounds,
    double       ContainerX, 
    double       ContentWidth)
{
    public static SectionGeometry For(SectionModel section)
    {
        var page   = section.PageSetup;
        var gutter = page.GutterPoints;

        // Gutter sits on the left: it shifts the content start right and narrows the width. Letter
        // 612 wide, margins 72 each, gutter 36 gives X 108, width 432.
        return new SectionGeometry(section, page,
            new LayoutRect(0, 0, page.Width, page.Height),
            page.MarginLeft + gutter, 
            page.Width - page.MarginLeft - page.MarginRight - gutter);
    }
}
