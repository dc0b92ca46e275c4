using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.PDF.Qpdf.Models
{
  /// <summary>
  /// Subtype, Rect and AppearanceDictionary have no nullable marker, so implementers must always
  /// return a value for them.
  /// </summary>
  public interface IQPdfAnnotationDict
  {
    QPdfName Subtype { get; }
    QPdfRect Rect { get; }
    QPdfAppearanceDict AppearanceDictionary { get; }

    /// <summary>
    /// Gets the optional annotation name (<c>/NM</c>), uniquely identifying it within the page.
    /// </summary>
    QPdfString? Name { get; }

    /// <summary>
    /// Gets the page that contains this annotation, if known.
    /// </summary>
    QPdfPage? Page { get; }
  }
}
