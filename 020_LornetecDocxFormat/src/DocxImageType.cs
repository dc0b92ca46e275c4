namespace Lornetec.Docx.Format;

/// <summary>
/// The image formats MainDocxPart.AddImagePart can add, each with its own content type and file
/// extension.
/// </summary>
public enum DocxImageType
{
    Bmp,
    Gif,
    Png,
    Tiff,
    Icon,
    Pcx,
    Jpeg,
    Emf,
    Wmf,
    Svg,
}
