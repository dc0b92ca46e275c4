using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>The redline side-by-side view: the structured change list plus the side-by-side PDF paths.</summary>
public sealed record RedlineSideBySideView(
    SideBySideChangeList View,
    FilePath LeftPdfPath,
    FilePath RightPdfPath);

/// <summary>One side of a comparison — its source (original or revised), clean PDF, and revision-annotated PDF.</summary>
public sealed record RedlineViewSide(
    FilePath SourcePath,
    FilePath PdfPath,
    FilePath RenderedPdfPath);
