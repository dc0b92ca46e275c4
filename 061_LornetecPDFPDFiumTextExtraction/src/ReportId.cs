using Lornetec.PDF.PDFiumTextExtraction.Classification;

namespace Lornetec.PDF.PDFiumTextExtraction
{
  /// <summary>
  /// DTO representing the id of a report.
  /// </summary>
  /// <remarks> Inherit from this type to create new kinds of report id types. </remarks>
  public class ReportId
  {
    /// <summary>
    /// Which of left or right *SIDE* the page is.
    /// Can be either "left" or "right".
    /// </summary>
    public string Side { get; set; }

    /// <summary>
    /// Index of *PAGE*.
    /// </summary>
    public int PageIndex { get; set; }
  }
}
