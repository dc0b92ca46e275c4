namespace Lornetec.Docx.Common;

/// <summary>
/// Specifies where comments should be displayed in generated PDFs.
/// </summary>
public enum PdfCommentDisplayHint
{
   /// <summary>
   /// Defers to the converter's default behaviour.
   /// </summary>
   Default = 0,

   /// <summary>
   /// Request a PDF converter to display comments in the PDFs annotations.
   /// </summary>
   ShowInAnnotations = 1
}
