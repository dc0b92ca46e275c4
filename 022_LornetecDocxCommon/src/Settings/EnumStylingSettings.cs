/*
 * Colour palettes chosen by members, which the palette extension classes map to concrete colours.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Docx.Common.Settings;

/// <summary>
/// With no JSON converter, this enum serializes as its number, and members after Auto are numbered
/// implicitly, so inserting one shifts all later values.
/// </summary>
[Serializable]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum TextColorPalette
{
   Auto = 0,
   Black,
   Blue,
   Turquoise,
   BrightGreen,
   BrightMint,
   Pink,
   PastelIndigo,
   Red,
   Yellow,
   BrightYellow,
   White,
   DarkBlue,
   Teal,
   Green,
   Violet,
   DarkRed,
   DarkYellow,
   Gray50,
   Gray25,
   ClassicBlue,
   ClassicRed,
   ClassicGreen,
   LeafGreen,
   VintageGreen,
}

[Serializable]
[JsonConverter(typeof(StringEnumConverter))]
public enum TableCellColorPalette
{
   NoHighlight = 0,
   Pink,
   LightYellow,
   LightBlue,
   LightPurple,
   LightOrange,
   LightGreen,
   Grey
}
