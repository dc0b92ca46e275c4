namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Numbering begins at the first page or after front matter, defaulting to FirstPage.
/// </summary>
public enum NumberingStart
{
    FirstPage = 0,
    AfterFrontMatter = 1,
}
