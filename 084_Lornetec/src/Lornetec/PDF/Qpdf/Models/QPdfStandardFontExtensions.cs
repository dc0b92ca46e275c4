/*
 * Maps each standard font value to the PDF base font name, written as a name with a leading slash.
 */
namespace Lornetec.PDF.Qpdf.Models
{
  internal static class QPdfStandardFontExtensions
  {
    public static string BaseFontName(this QPdfStandardFont font)
    {
      // Helvetica and any undefined cast value both fall to the default arm, so this switch never
      // throws.
      return font switch
      {
        QPdfStandardFont.HelveticaBold => "/Helvetica-Bold",
        QPdfStandardFont.Courier => "/Courier",
        QPdfStandardFont.TimesRoman => "/Times-Roman",
        _ => "/Helvetica",
      };
    }
  }
}
