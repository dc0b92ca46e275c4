namespace Lornetec.Docx.Common;

/// <summary>
/// Specifies the engine to use for converting PDFs to DOCXs.
/// </summary>
/// <remarks>
/// This type is similar to <see cref="PdfToDocxConversionEngine"/>, but with
/// a default value defined which makes it more suitable to use in requests.
/// </remarks>
public enum PdfToDocxConversionEngineDto
{
   /// <summary>
   /// Uses the default conversion engine.
   /// </summary>
   Default = 0,

   /// <summary>
   /// Uses the internal converter - which is Apryse.
   /// </summary>
   Internal = 1,

   /// <summary>
   /// Uses Microsoft Office interop to convert the PDF.
   /// </summary>
   Office = 2,

   /// <summary>
   /// Uses Apryse to convert the PDF.
   /// </summary>
   Apryse = 3
}
