/*
 * Text styling enums: one combinable flag set and one that picks a single decoration.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Docx.Common.Settings;

[Serializable]
[Flags]
[JsonConverter(typeof(StringEnumConverter))]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum TextEmphasis
{
   None = 0,
   /// <summary>
   /// Bold | Italic gives 3, meaning both emphases at once.
   /// </summary>
   Bold = 1 << 0,
   Italic = 1 << 1
}

/// <summary>
/// Not a flag set, so only one decoration is held; members count up from None = 0 to
/// DoubleStrikethrough = 6.
/// </summary>
[Serializable]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum SimpleTextDecoration
{
   None = 0,
   Bold,
   Italic,
   Underline,
   Strikethrough,
   DoubleUnderline,
   DoubleStrikethrough
}
