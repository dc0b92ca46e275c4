namespace Lornetec.Docx.Layout.Model;


/// <summary>
/// Page border decoration drawn around each sheet. <c>OffsetFrom</c> anchors the insets to the
/// text boundary or the page edge; <c>Display</c> is first-page vs not-first-page vs all pages;
/// <c>BehindText</c> draws them under page content.
/// </summary>
public sealed record PageBorders(
    PageBorderEdge? Top,
    PageBorderEdge? Left,
    PageBorderEdge? Bottom,
    PageBorderEdge? Right,
    PageBorderOffsetFrom OffsetFrom,
    PageBorderDisplay Display,
    bool BehindText)
{
    /// <summary>Whether these borders apply to a sheet of the given page kind (first vs not-first page of the section).</summary>
    public bool AppliesToPage(bool isFirstPageOfSection) => this.Display switch
    {
        PageBorderDisplay.FirstPage => isFirstPageOfSection,
        PageBorderDisplay.NotFirstPage => !isFirstPageOfSection,
        _ => true,
    };

    /// <summary>True when at least one edge is visible.</summary>
    public bool HasVisibleEdge =>
        this.Top?.IsVisible == true || this.Left?.IsVisible == true
        || this.Bottom?.IsVisible == true || this.Right?.IsVisible == true;
}
