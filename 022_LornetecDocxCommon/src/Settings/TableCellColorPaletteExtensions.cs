/*
 * Converts table cell palette members to colours and back. A forward table fixes each member's
 * colour, and a reverse table built from it turns a colour back into a member. Colours that are
 * not exact matches fall back to the nearest palette colour, and an empty colour stands for no
 * highlight.
 */
using System.Drawing;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Common.Settings;

public static class TableCellColorPaletteExtensions
{
   /// <summary>
   /// Every entry has a different colour string, so the reverse table can be built with a plain
   /// ToDictionary without duplicate keys.
   /// </summary>
   private static readonly Dictionary<TableCellColorPalette, Color> _ColorLookup = new()
   {
      {TableCellColorPalette.NoHighlight, ColorTranslator.FromHtml("#FFFFFF")},
      {TableCellColorPalette.Pink, ColorTranslator.FromHtml("#FCE6F4")},
      {TableCellColorPalette.LightYellow, ColorTranslator.FromHtml("#FEF4DE")},
      {TableCellColorPalette.LightBlue, ColorTranslator.FromHtml("#E1F2FA")},
      {TableCellColorPalette.LightPurple, ColorTranslator.FromHtml("#EADFEF")},
      {TableCellColorPalette.LightOrange, ColorTranslator.FromHtml("#FCE3D0")},
      {TableCellColorPalette.LightGreen, ColorTranslator.FromHtml("#E9F8CE")},
      {TableCellColorPalette.Grey, ColorTranslator.FromHtml("#EFEDED")}
   };

   private static readonly Dictionary<Color, TableCellColorPalette> _ReverseColorLookup =
      _ColorLookup.ToDictionary(kv => kv.Value, kv => kv.Key);

   /// <summary>
   /// A value outside the table, such as an int cast to the enum, makes the indexer throw
   /// KeyNotFoundException.
   /// </summary>
   public static Color ToBrushColor(this TableCellColorPalette paletteColour)
   {
      return _ColorLookup[paletteColour];
   }

   /// <summary>
   /// NoHighlight gives Color.Empty here even though ToBrushColor gives its table colour.
   /// </summary>
   public static Color ToHighlightColor(this TableCellColorPalette paletteColour)
   {
      var highlightColour = paletteColour is TableCellColorPalette.NoHighlight
         ? Color.Empty
         : _ColorLookup[paletteColour];

      return highlightColour;
   }

   public static TableCellColorPalette ToTablePaletteColor(this Color color)
   {
      // Empty is checked first because it equals no table colour and would otherwise go to the
      // nearest-neighbour search, so NoHighlight comes back from ToHighlightColor's output.
      if (color.IsEmpty)
      {
         return TableCellColorPalette.NoHighlight;
      }

      if (_ReverseColorLookup.TryGetValue(color, out var exactMatch))
      {
         return exactMatch;
      }

      var nearestNeighbour = color.NearestNeighbour(_ReverseColorLookup.Keys);

      return _ReverseColorLookup[nearestNeighbour];
   }
}
