namespace Lornetec.Docx.Common;

/// <summary>
/// Specifies the engine to use for converting DOCXs to PDFs.
/// </summary>
public enum DocxToPdfConversionEngine
{
   /// <summary>
   /// Uses Aspose to convert the DOCX.
   /// </summary>
   Aspose = 1,

   /// <summary>
   /// Uses Microsoft Office interop to convert the DOCX.
   /// </summary>
   /// <remarks>
   /// This requires Microsoft Office and Microsoft Windows.
   /// </remarks>
   Office = 2,

   /// <summary>
   /// Uses the internal layout engine to convert the DOCX.
   /// </summary>
   /// <remarks>
   /// This is a work in progress.
   /// </remarks>
   DocxLayout = 3
}
