namespace Lornetec.Docx.Common;

/// <summary>
/// Specifies the engine to use for converting PDFs to DOCXs.
/// </summary>
public enum PdfToDocxConversionEngine
{
   /// <summary>
   /// Uses Aspose to convert the PDF.
   /// </summary>
   Aspose = 1,

   /// <summary>
   /// Uses Microsoft Office interop to convert the PDF.
   /// </summary>
   /// <remarks>
   /// This requires Microsoft Office and Microsoft Windows.
   /// </remarks>
   Office = 2,

   /// <summary>
   /// Uses Apryse to convert the PDF.
   /// </summary>
   Apryse = 3
}
