namespace Lornetec.Html.Model.Processing;

/// <summary>
/// Specifies how to handle processing of HTML strikethrough and underline elements.
/// </summary>
public enum StrikethroughAndUnderlineHandling
{
  /// <summary>
  /// All strikethrough and underline HTML elements should be converted to their
  /// respective CSS styles (e.g., `text-decoration: underline`).
  /// </summary>
  ConvertToStyles,

  /// <summary>
  /// All strikethrough and underline HTML elements should be converted to their
  /// respective CSS styles, but the HTML elements should also be serialised.
  /// </summary>
  /// <remarks>
  /// This can be useful to preserve the original HTML structure, while also
  /// ensuring that the styles are applied correctly.
  /// </remarks>
  ConvertToStylesSerializeElements,
}
