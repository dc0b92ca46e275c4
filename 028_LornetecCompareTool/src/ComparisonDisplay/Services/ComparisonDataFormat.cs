namespace Lornetec.CompareTool.ComparisonDisplay.Services;

/// <summary>
/// The shape of a comparison's raw change data, which decides how it is converted to the viewer's
/// ideal format: Word, PowerPoint and Excel change lists, or the side-by-side PDF (legacy) data.
/// </summary>
public enum ComparisonDataFormat
{
    Docx,
    Pptx,
    Xlsx,
    Legacy
}
