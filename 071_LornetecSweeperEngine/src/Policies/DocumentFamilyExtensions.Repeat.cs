/*
 * Maps a file extension to the document family it is handled as, or to null when the extension
 * falls in none of them.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Policies;

public static class DocumentFamilyExtensions
{
    public static DocumentFamily? Family(this FileExtension extension)
    {
        // Rtf is grouped with Word, and the macro-enabled and binary variants such as Docm, Pptm,
        // Xlsm and Xlsb share their family with the plain formats.
        switch (extension)
        {
            // PDF
            case FileExtension.Pdf:
                return DocumentFamily.Pdf;

            // Word
            case FileExtension.Doc:
            case FileExtension.Docx:
            case FileExtension.Docm:
            case FileExtension.Rtf:
                return DocumentFamily.Word;
            
            // Slides
            case FileExtension.Ppt:
            case FileExtension.Pptx:
            case FileExtension.Pptm:
                return DocumentFamily.Slides;
            
            // Excel
            case FileExtension.Xls:
            case FileExtension.Xlsx:
            case FileExtension.Xlsm:
            case FileExtension.Xlsb:
                return DocumentFamily.Excel;

            // Images
            case FileExtension.Jpg:
            case FileExtension.Jpeg:
            case FileExtension.Png:

            // Metafile formats Emf and Wmf count as images alongside the raster formats.
            case FileExtension.Emf:
            case FileExtension.Wmf:
            case FileExtension.Bmp:
            case FileExtension.Gif:
                return DocumentFamily.Image;

            // Any extension not listed yields null, so a null result means the extension has no
            // family here.
            default:
                return null;
        }
    }
}
