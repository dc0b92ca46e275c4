namespace Lornetec.Html.Model.Lists.Ordinals;

/// <summary>
/// Represents a format for ordinal numbers.
/// </summary>
internal enum OrdinalFormat
{
  /// <summary>
  /// Represents a decimal format, e.g., "1", "2", "3", etc.
  /// </summary>
  Decimal,

  /// <summary>
  /// Represents a lowercase letter format, e.g., "a", "b", "c", etc.
  /// </summary>
  LowerLetter,

  /// <summary>
  /// Represents an uppercase letter format, e.g., "A", "B", "C", etc.
  /// </summary>
  UpperLetter,

  /// <summary>
  /// Represents a lowercase Roman numeral format, e.g., "i", "ii", "iii", etc.
  /// </summary>
  LowerRoman,

  /// <summary>
  /// Represents an uppercase Roman numeral format, e.g., "I", "II", "III", etc.
  /// </summary>
  UpperRoman,
}
