namespace Lornetec.PDF.Qpdf.Models
{
  /// <summary>
  /// The standard PDF fonts available for drawing text.
  /// </summary>
  public enum QPdfStandardFont
  {
    /// <summary>
    /// The explicit values keep each member fixed if members are reordered or new ones are added.
    /// </summary>
    Helvetica = 0,
    HelveticaBold = 1,
    Courier = 2,
    TimesRoman = 3,
  }
}
