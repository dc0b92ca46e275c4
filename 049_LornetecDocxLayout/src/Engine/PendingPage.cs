using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Snapshot of a finished page that the page-numbering pass can rewrite
/// before it becomes a final page.
/// </summary>
/// <param name="PageNumber">Sequential page index.</param>
/// <param name="Bounds">Page bounds.</param>
/// <param name="Blocks">Body frames.</param>
/// <param name="PageSetup">The page dimensions / margins of the section this page belongs to.</param>
/// <param name="ContentWidth">Body content width for this section.</param>
/// <param name="ContainerX">X origin for body block packing.</param>
/// <param name="HeaderContent">Section header blocks.</param>
/// <param name="FooterContent">Section footer blocks.</param>
/// <param name="SectionSourcePath">Source part path of the section.</param>
/// <param name="Footnotes">The footnote area frame or <c>null</c> when no footnotes landed on this page.</param>
/// <param name="BodyFloats">Floating objects on this page.</param>
/// <param name="FloatingTables">Floating tables on this page.</param>
/// <param name="ColumnSeparators">Rules to paint between body columns.</param>
/// <param name="IsFirstPageOfSection">True for the first page of each section.</param>
internal sealed record PendingPage(
    int PageNumber,
    LayoutRect Bounds,
    IReadOnlyList<BlockFrame> Blocks,
    PageSetup PageSetup,
    double ContentWidth,
    double ContainerX,
    IReadOnlyList<DocumentBlock> HeaderContent,
    IReadOnlyList<DocumentBlock> FooterContent,
    string SectionSourcePath,
    FootnoteAreaFrame? Footnotes,
    IReadOnlyList<FloatingObjectFrame> BodyFloats,
    IReadOnlyList<FloatingTableFrame> FloatingTables,
    IReadOnlyList<ColumnSeparator> ColumnSeparators,
    bool IsFirstPageOfSection)
{
    /// <summary>Page number written by the numbering pass; starts out as <see cref="PageNumber"/>.</summary>
    public int NumberedPageNumber { get; init; } = PageNumber;

    /// <summary>The number format written by the numbering pass, or <c>null</c>.</summary>
    public NumberFormat? PageNumberFormat { get; init; }
}
