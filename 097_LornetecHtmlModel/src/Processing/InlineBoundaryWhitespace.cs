namespace Lornetec.Html.Model.Processing;

/// <summary>
/// Determines how whitespace following non-block (inline) tags should be handled.
/// </summary>
public enum InlineBoundaryWhitespace
{
  /// <summary>
  /// Whitespace following non-block tags will be preserved.
  /// </summary>
  Preserve,

  /// <summary>
  /// Whitespace following non-block tags will be collapsed where possible.
  /// </summary>
  Collapse,
}
