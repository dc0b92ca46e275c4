namespace Lornetec.Docx.Common;

/// <summary>
/// Specifies the engine to use for converting DOCXs to PDFs.
/// </summary>
/// <remarks>
/// This type is an exact match to <see cref="DocxToPdfConversionEngine"/>, but with
/// a default value defined which makes it more suitable to use in requests.
/// </remarks>
public enum DocxToPdfConversionEngineDto
{
   /// <summary>
   /// Uses the default conversion engine.
   /// </summary>
   Default = 0,

   /// <summary>
   /// Uses Aspose to convert the DOCX.
   /// </summary>
   Aspose = 1,

   /// <summary>
   /// Uses Microsoft Office interop to convert the DOCX.
   /// </summary>
   Office = 2,

   /// <summary>
   /// Uses the internal converter - which doesn't use the layout engine
   /// to convert the DOCX.
   /// </summary>
   [Obsolete("Docx 'Internal' engine is superseded by the more accurate " + nameof(DocxLayout)
      + " engine - which is still in development.")]
   Internal = 3,

   /// <summary>
   /// Uses the internal layout engine to convert the DOCX.
   /// </summary>
   /// <remarks>
   /// This is a work in progress.
   /// </remarks>
   DocxLayout = 4
}
