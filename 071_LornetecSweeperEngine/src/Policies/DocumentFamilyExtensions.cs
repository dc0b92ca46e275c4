namespace Lornetec.Sweeper.Engine.Policies;

using Lornetec.Utilities.NetStandard.Files;

/// <summary>
/// Several extensions share one family; for example, Doc, Docx, Docm and Dot all map to Word. Any
/// extension not listed maps to null, so callers must treat null as an unsupported file rather than
/// as a default family.
/// </summary>
public static class DocumentFamilyExtensions
{
    /// <summary>
    /// Returns the <see cref="DocumentFamily"/> for a given <see cref="FileExtension"/>,
    /// or <c>null</c> if the extension does not belong to a supported document family.
    /// </summary>
    public static DocumentFamily? Family(this FileExtension extension) => extension switch
    {
        FileExtension.Pdf => DocumentFamily.Pdf,
        FileExtension.Doc or FileExtension.Docx or FileExtension.Docm or FileExtension.Dot => DocumentFamily.Word,
        FileExtension.Pptx or FileExtension.Pptm or FileExtension.Ppsx => DocumentFamily.Slides,
        FileExtension.Xls or FileExtension.Xlsx or FileExtension.Xlsm or FileExtension.Xlsb => DocumentFamily.Excel,
        FileExtension.Png or FileExtension.Jpg or FileExtension.Jpeg or FileExtension.Tif or FileExtension.Tiff or FileExtension.Bmp or FileExtension.Gif or FileExtension.Webp => DocumentFamily.Image,
        _ => null,
    };
}
