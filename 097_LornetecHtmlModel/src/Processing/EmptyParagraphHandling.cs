namespace Lornetec.Html.Model.Processing;

/// <summary>
/// Determines if completely empty (i.e., singular-line breaks) should be nullified.
/// </summary>
public enum EmptyParagraphHandling
{
  /// <summary>
  /// Do nothing; completely empty paragraphs are preserved as-is.
  /// </summary>
  None,

  /// <summary>
  /// Completely empty paragraphs are nullified.
  /// </summary>
  Normalise,
}
