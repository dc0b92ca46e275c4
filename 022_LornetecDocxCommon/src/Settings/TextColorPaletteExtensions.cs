/*
 * Converts text palette members to colours and back. A forward table gives each member a colour,
 * and a reverse table built from it maps colours to members. A colour that is not in the reverse
 * table is matched to the nearest colour among its keys, so any colour yields some member. Auto
 * and Black share one colour string, so the reverse direction cannot tell them apart.
 */
using System.Drawing;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Common.Settings;

public static class TextColorPaletteExtensions
{
   /// <summary>
   /// Auto and Black both use the same colour string, so this table has duplicate values.
   /// </summary>
   private static readonly Dictionary<TextColorPalette, Color> _ColorLookup = new()
   {
      {TextColorPalette.Auto, ColorTranslator.FromHtml("#000000")},
      {TextColorPalette.Black, ColorTranslator.FromHtml("#000000")},
      {TextColorPalette.Blue, ColorTranslator.FromHtml("#2E97D3")},
      {TextColorPalette.Turquoise, ColorTranslator.FromHtml("#3EAFC2")},
      {TextColorPalette.BrightGreen, ColorTranslator.FromHtml("#84A35B")},
      {TextColorPalette.BrightMint, ColorTranslator.FromHtml("#4FFFB0")},
      {TextColorPalette.Pink, ColorTranslator.FromHtml("#CE338F")},
      {TextColorPalette.PastelIndigo, ColorTranslator.FromHtml("#CEACE6")},
      {TextColorPalette.Red, ColorTranslator.FromHtml("#B5082E")},
      {TextColorPalette.Yellow, ColorTranslator.FromHtml("#FAD272")},
      {TextColorPalette.BrightYellow, ColorTranslator.FromHtml("#FFFF00")},
      {TextColorPalette.White, ColorTranslator.FromHtml("#FFFFFF")},
      {TextColorPalette.DarkBlue, ColorTranslator.FromHtml("#376E96")},
      {TextColorPalette.Teal, ColorTranslator.FromHtml("#1B9CAB")},
      {TextColorPalette.Green, ColorTranslator.FromHtml("#2C6234")},
      {TextColorPalette.Violet, ColorTranslator.FromHtml("#633277")},
      {TextColorPalette.DarkRed, ColorTranslator.FromHtml("#881824")},
      {TextColorPalette.DarkYellow, ColorTranslator.FromHtml("#E09A2B")},
      {TextColorPalette.Gray50, ColorTranslator.FromHtml("#50565E")},
      {TextColorPalette.Gray25, ColorTranslator.FromHtml("#A0A3A9")},
      {TextColorPalette.ClassicBlue, ColorTranslator.FromHtml("#0000FF")},
      {TextColorPalette.ClassicRed, ColorTranslator.FromHtml("#FF0000")},
      {TextColorPalette.ClassicGreen, ColorTranslator.FromHtml("#00FF00")},
      {TextColorPalette.LeafGreen, ColorTranslator.FromHtml("#68B252")},
      {TextColorPalette.VintageGreen, ColorTranslator.FromHtml("#008000")},
   };

   /// <summary>
   /// The duplicate Auto and Black colour would make a plain ToDictionary throw on a repeated key,
   /// so a version that ignores doubles is used, leaving one member for that colour.
   /// </summary>
   private static readonly Dictionary<Color, TextColorPalette> _ReverseColorLookup =
      _ColorLookup.ToDictionaryIgnoringDoubles(kv => kv.Value, kv => kv.Key);

   /// <summary>
   /// A value missing from the table, such as an undefined int cast to the enum, makes the indexer
   /// throw KeyNotFoundException.
   /// </summary>
   public static Color ToColor(this TextColorPalette paletteColour)
   {
      return _ColorLookup[paletteColour];
   }

   /// <summary>
   /// Converting Auto to a colour and back can return Black or Auto, since only one of them is kept
   /// for their shared colour.
   /// </summary>
   public static TextColorPalette ToTextPaletteColor(this Color color)
   {
      if (_ReverseColorLookup.TryGetValue(color, out var exactMatch))
      {
         return exactMatch;
      }

      // The search only covers the reverse table's keys, so its result is always found by the
      // indexer below.
      var nearestNeighbour = color.NearestNeighbour(_ReverseColorLookup.Keys);

      return _ReverseColorLookup[nearestNeighbour];
   }
}
