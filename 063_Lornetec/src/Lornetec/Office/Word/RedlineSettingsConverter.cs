/*
 * Builds the Word interop markup settings from a RedlineSettings value, falling back to
 * RedlineSettings.Default when it is null. Each text revision style is turned into a Word colour
 * index and a mark enum for its revision kind. Each cell style becomes a Word cell colour, and the
 * revised-line mark is looked up in a fixed table. The palette and decoration reductions are done
 * by extension methods defined outside this file. Any value these switches do not list ends in an
 * ArgumentOutOfRangeException, and a revised-line mark missing from the table fails when it is
 * looked up.
 */
using Lornetec.Docx.Common.Settings;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Lornetec.Office.Word
{
  /// <summary>
  /// Holds no mutable state: apart from the read-only lookup table, every member is a pure
  /// extension method, so conversions can run from any thread.
  /// </summary>
  internal static class RedlineSettingsConverter
  {
    /// Converts a value of <see cref="RedlineSettings"/> into an equivalent <see cref= "WordApplicationMarkupSettings" />.
    public static WordApplicationMarkupSettings ToWordApplicationMarkupSettings(this RedlineSettings settings) {
      // A null argument is not an error here; it yields the same result as converting
      // RedlineSettings.Default.
      var m = settings ?? RedlineSettings.Default;
      return new WordApplicationMarkupSettings {
        DeletedTextColor = m.TextDeletion.ToTextColor(),
        InsertedTextColor = m.TextInsertion.ToTextColor(),
        MoveFromTextColor = m.TextMoveFrom.ToTextColor(),
        MoveToTextColor = m.TextMoveTo.ToTextColor(),
        InsertedTextMark = m.TextInsertion.ToInsertedTextMark(),
        DeletedTextMark = m.TextDeletion.ToDeletedTextMark(),
        MoveFromTextMark = m.TextMoveFrom.ToMoveFromTextMark(),
        MoveToTextMark = m.TextMoveTo.ToMoveToTextMark(),
        DeletedCellColor = m.CellDelete.ToCellColor(),
        InsertedCellColor = m.CellInsert.ToCellColor(),
        MergedCellColor = m.CellMerge.ToCellColor(),
        SplitCellColor = m.CellSplit.ToCellColor(),
        RevisedLinesMark = RevisedLinesMarks[m.RevisedLine.Mark],
      };
    }

    /// <summary>
    /// Text colour wins and the highlight colour is used only when the text colour resolves to
    /// wdAuto, either because it is null or because it maps to the Auto palette entry. For example,
    /// a null TextColor with a Red HighlightColour gives wdRed, and if both resolve to auto the
    /// result stays wdAuto.
    /// </summary>
    private static WdColorIndex ToTextColor(this RedlineTextStyle m) {
      var colour = m.TextColor.ToColour();
      return colour != WdColorIndex.wdAuto ? colour : m.HighlightColour.ToColour();
    }

    /// <summary>
    /// A missing colour short-circuits to wdAuto before any palette lookup, so the palette
    /// conversion never sees null.
    /// </summary>
    private static WdColorIndex ToColour(this Color? m) {
      if (!m.HasValue)
        return WdColorIndex.wdAuto;

      // The colour is first snapped to a named palette entry, then mapped case by case. Several
      // entries share one Word index, so the mapping cannot be reversed to recover the palette
      // entry.
      switch (m.Value.ToTextPaletteColor()) {
        case TextColorPalette.Auto:
          return WdColorIndex.wdAuto;
        case TextColorPalette.Black:
          return WdColorIndex.wdBlack;
        case TextColorPalette.Blue:
          return WdColorIndex.wdBlue;
        case TextColorPalette.Turquoise:
          return WdColorIndex.wdTurquoise;
        case TextColorPalette.BrightGreen:
          return WdColorIndex.wdBrightGreen;
        // BrightMint and BrightGreen produce the same Word colour, as do PastelIndigo and Pink on
        // the next case.
        case TextColorPalette.BrightMint:
          return WdColorIndex.wdBrightGreen;
        case TextColorPalette.Pink:
          return WdColorIndex.wdPink;
        case TextColorPalette.PastelIndigo:
          return WdColorIndex.wdPink;
        case TextColorPalette.Red:
          return WdColorIndex.wdRed;
        case TextColorPalette.Yellow:
          return WdColorIndex.wdYellow;
        case TextColorPalette.BrightYellow:
          return WdColorIndex.wdYellow;
        case TextColorPalette.White:
          return WdColorIndex.wdWhite;
        case TextColorPalette.DarkBlue:
          return WdColorIndex.wdDarkBlue;
        case TextColorPalette.Teal:
          return WdColorIndex.wdTeal;
        case TextColorPalette.Green:
          return WdColorIndex.wdGreen;
        case TextColorPalette.Violet:
          return WdColorIndex.wdViolet;
        case TextColorPalette.DarkRed:
          return WdColorIndex.wdDarkRed;
        case TextColorPalette.DarkYellow:
          return WdColorIndex.wdDarkYellow;
        case TextColorPalette.Gray50:
          return WdColorIndex.wdGray50;
        case TextColorPalette.Gray25:
          return WdColorIndex.wdGray25;
        // The Classic and green-variant entries collapse onto the basic Word indexes: ClassicBlue
        // to blue, ClassicRed to red, and ClassicGreen, LeafGreen and VintageGreen all to bright
        // green.
        case TextColorPalette.ClassicBlue:
          return WdColorIndex.wdBlue;
        case TextColorPalette.ClassicRed:
          return WdColorIndex.wdRed;
        case TextColorPalette.ClassicGreen:
          return WdColorIndex.wdBrightGreen;
        case TextColorPalette.LeafGreen:
          return WdColorIndex.wdBrightGreen;
        case TextColorPalette.VintageGreen:
          return WdColorIndex.wdBrightGreen;
      }
      // Reached only when the palette value matches none of the cases above, since the switch has
      // no default branch. Adding a palette entry without a case here makes conversion throw.
      throw new ArgumentOutOfRangeException("color", m, "");
    }

    /// <summary>
    /// Read-only and built once, before its first read, so lookups in
    /// ToWordApplicationMarkupSettings always see all three entries.
    /// </summary>
    private static readonly Dictionary<WordMarkupRevisedLineMark, WdRevisedLinesMark> RevisedLinesMarks =
      new Dictionary<WordMarkupRevisedLineMark, WdRevisedLinesMark> {
        {WordMarkupRevisedLineMark.None, WdRevisedLinesMark.wdRevisedLinesMarkNone },
        {WordMarkupRevisedLineMark.Left, WdRevisedLinesMark.wdRevisedLinesMarkLeftBorder },
        {WordMarkupRevisedLineMark.Right, WdRevisedLinesMark.wdRevisedLinesMarkRightBorder},
      };

    /// <summary>
    /// Table cells use a separate, smaller palette than text. Grey maps to Word's light gray, and
    /// any colour the table palette conversion returns outside these eight cases throws.
    /// </summary>
    private static WdCellColor ToCellColor(this RedlineHighlightStyle m) {
      switch (m.HighlightColor.ToTablePaletteColor()) {
        case TableCellColorPalette.NoHighlight:
          return WdCellColor.wdCellColorNoHighlight;
        case TableCellColorPalette.Pink:
          return WdCellColor.wdCellColorPink;
        case TableCellColorPalette.LightYellow:
          return WdCellColor.wdCellColorLightYellow;
        case TableCellColorPalette.LightBlue:
          return WdCellColor.wdCellColorLightBlue;
        case TableCellColorPalette.LightPurple:
          return WdCellColor.wdCellColorLightPurple;
        case TableCellColorPalette.LightOrange:
          return WdCellColor.wdCellColorLightOrange;
        case TableCellColorPalette.LightGreen:
          return WdCellColor.wdCellColorLightGreen;
        case TableCellColorPalette.Grey:
          return WdCellColor.wdCellColorLightGray;
        default:
          throw new ArgumentOutOfRangeException("style", m, "");
      }
    }

    /// <summary>
    /// The style is reduced to one simple decoration, and None means the revision is shown by
    /// colour alone. The same seven decorations are handled by the deleted, move-from and move-to
    /// converters below, so a new decoration must be added to all four switches.
    /// </summary>
    private static WdInsertedTextMark ToInsertedTextMark(this RedlineTextStyle m) {
      switch (m.ToSimpleTextDecoration()) {
        case SimpleTextDecoration.None:
          return WdInsertedTextMark.wdInsertedTextMarkColorOnly;
        case SimpleTextDecoration.Bold:
          return WdInsertedTextMark.wdInsertedTextMarkBold;
        case SimpleTextDecoration.Italic:
          return WdInsertedTextMark.wdInsertedTextMarkItalic;
        case SimpleTextDecoration.Underline:
          return WdInsertedTextMark.wdInsertedTextMarkUnderline;
        case SimpleTextDecoration.Strikethrough:
          return WdInsertedTextMark.wdInsertedTextMarkStrikeThrough;
        case SimpleTextDecoration.DoubleStrikethrough:
          return WdInsertedTextMark.wdInsertedTextMarkDoubleStrikeThrough;
        case SimpleTextDecoration.DoubleUnderline:
          return WdInsertedTextMark.wdInsertedTextMarkDoubleUnderline;
        default:
          throw new ArgumentOutOfRangeException("style", m, "");
      }
    }

    /// <summary>
    /// Mirrors the inserted-text mapping one to one, returning Word's deleted-text mark for each
    /// decoration.
    /// </summary>
    private static WdDeletedTextMark ToDeletedTextMark(this RedlineTextStyle m) {
      switch (m.ToSimpleTextDecoration()) {
        case SimpleTextDecoration.None:
          return WdDeletedTextMark.wdDeletedTextMarkColorOnly;
        case SimpleTextDecoration.Bold:
          return WdDeletedTextMark.wdDeletedTextMarkBold;
        case SimpleTextDecoration.Italic:
          return WdDeletedTextMark.wdDeletedTextMarkItalic;
        case SimpleTextDecoration.Underline:
          return WdDeletedTextMark.wdDeletedTextMarkUnderline;
        case SimpleTextDecoration.Strikethrough:
          return WdDeletedTextMark.wdDeletedTextMarkStrikeThrough;
        case SimpleTextDecoration.DoubleStrikethrough:
          return WdDeletedTextMark.wdDeletedTextMarkDoubleStrikeThrough;
        case SimpleTextDecoration.DoubleUnderline:
          return WdDeletedTextMark.wdDeletedTextMarkDoubleUnderline;
        default:
          throw new ArgumentOutOfRangeException("style", m, "");
      }
    }

    /// <summary>
    /// The cases are listed in a different order from the inserted and deleted converters, but each
    /// decoration still maps to the move-from mark of the same name, with None giving colour only.
    /// </summary>
    private static WdMoveFromTextMark ToMoveFromTextMark(this RedlineTextStyle m) {
      switch (m.ToSimpleTextDecoration()) {
        case SimpleTextDecoration.Bold:
          return WdMoveFromTextMark.wdMoveFromTextMarkBold;
        case SimpleTextDecoration.None:
          return WdMoveFromTextMark.wdMoveFromTextMarkColorOnly;
        case SimpleTextDecoration.DoubleStrikethrough:
          return WdMoveFromTextMark.wdMoveFromTextMarkDoubleStrikeThrough;
        case SimpleTextDecoration.DoubleUnderline:
          return WdMoveFromTextMark.wdMoveFromTextMarkDoubleUnderline;
        case SimpleTextDecoration.Italic:
          return WdMoveFromTextMark.wdMoveFromTextMarkItalic;
        case SimpleTextDecoration.Strikethrough:
          return WdMoveFromTextMark.wdMoveFromTextMarkStrikeThrough;
        case SimpleTextDecoration.Underline:
          return WdMoveFromTextMark.wdMoveFromTextMarkUnderline;
        default:
          throw new ArgumentOutOfRangeException("style", m, "");
      }
    }

    /// <summary>
    /// Same decoration-to-mark pairing as the move-from converter, producing Word's move-to marks;
    /// an unlisted decoration throws here as well.
    /// </summary>
    private static WdMoveToTextMark ToMoveToTextMark(this RedlineTextStyle m) {
      switch (m.ToSimpleTextDecoration()) {
        case SimpleTextDecoration.Bold:
          return WdMoveToTextMark.wdMoveToTextMarkBold;
        case SimpleTextDecoration.None:
          return WdMoveToTextMark.wdMoveToTextMarkColorOnly;
        case SimpleTextDecoration.DoubleStrikethrough:
          return WdMoveToTextMark.wdMoveToTextMarkDoubleStrikeThrough;
        case SimpleTextDecoration.DoubleUnderline:
          return WdMoveToTextMark.wdMoveToTextMarkDoubleUnderline;
        case SimpleTextDecoration.Italic:
          return WdMoveToTextMark.wdMoveToTextMarkItalic;
        case SimpleTextDecoration.Strikethrough:
          return WdMoveToTextMark.wdMoveToTextMarkStrikeThrough;
        case SimpleTextDecoration.Underline:
          return WdMoveToTextMark.wdMoveToTextMarkUnderline;
        default:
          throw new ArgumentOutOfRangeException("style", m, "");
      }
    }
  }
}
