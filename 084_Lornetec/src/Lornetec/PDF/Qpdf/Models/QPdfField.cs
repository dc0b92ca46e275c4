using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.PDF.Qpdf.Models
{
  /// <summary>
  /// Represents a QPdf form field dictionary
  /// </summary>
  public interface IQPdfFieldDict
  {
    /// <summary>
    /// Get the underlying qpdf dictionary for this field dictionary.
    /// </summary>
    QPdfDict GetHandle();

    /// <summary>
    /// Gets the resolved field type, or <c>null</c> if not declared in this
    /// dictionary or any ancestor.
    /// </summary>
    QPdfFieldType? FieldType { get; }

    /// <summary>
    /// Get this field's parent field.
    /// </summary>
    QPdfNonTerminalFieldDict? Parent { get; }
  }

  /// <summary>
  /// Represents a qpdf terminal form field dictionary
  /// </summary>
  public interface IQPdfTerminalFieldDict : IQPdfFieldDict
  {
    /// <summary>
    /// Gets the field's default appearance string (<c>/DA</c>), which resolves through
    /// the field hierarchy.
    /// </summary>
    QPdfString? DefaultAppearance { get; }

    /// <summary>
    /// Gets the current field value (<c>/V</c>) for terminal fields. May be a <c>QPdfString</c>,
    /// <c>QPdfArray</c>, or <c>QPdfName</c>.
    /// </summary>
    QPdfObject? Value { get; }
  }

  /// <summary>
  /// Represents the standard form field types defined by the PDF specification.
  /// </summary>
  public enum QPdfFieldType
  {
    /// <summary>
    /// The field is a button (checkbox, radio button, or push button).
    /// </summary>
    Button,

    /// <summary>
    /// The field is a text input.
    /// </summary>
    Text,

    /// <summary>
    /// The field is a list box or combo box.
    /// </summary>
    Choice,

    /// <summary>
    /// The field is a signature field.
    /// </summary>
    Signature,
  }
}
