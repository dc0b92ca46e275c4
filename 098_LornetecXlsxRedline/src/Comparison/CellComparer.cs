/*
 * Marks up a result worksheet cell by cell where two worksheets differ. CompareValues writes a
 * character diff of the two values into the result cell, shades it, and colours each span as
 * deleted, inserted or unchanged. CompareFormulas shades cells whose formulas differ and records
 * them in a shared cache. AddFormulaChangeMessages later passes that cache on, with the result
 * rows that exist on both sides. MarkupCellDelIns styles cells present on only one side, and every
 * colour and text style comes from the settings passed in.
 */
using Aspose.Cells;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xlsx.ChangeList;
using Lornetec.Xlsx.Redline.Extensions;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Xlsx.Redline.Comparison;

/// <summary>
/// changeLog may be null; it is used only when handing the formula change cache its messages.
/// </summary>
internal sealed class CellComparer(WorksheetLog? changeLog, ExcelRedlineSettings settings)
{
    // logging
    private readonly WorksheetLog? _changeLog = changeLog;

    // Settings
    private readonly ExcelRedlineSettings _settings = settings;

    // cache of formula changes, so they can be referred to by cell
    private readonly FormulaChangeCache _formulaChangeCache = new();

    /// <summary>
    /// Font colour, underline and strike for removed text, used both for whole deleted cells and
    /// for deleted spans inside a changed value.
    /// </summary>
    private ExcelCellTextStyle DeletedTextStyle => _settings.MarkupSettings.DeletedTextStyle;

    private ExcelCellTextStyle InsertedTextStyle => _settings.MarkupSettings.InsertedTextStyle;

    /// <summary>
    /// Returns false without touching result when either the displayed strings or the raw strings
    /// are equal; otherwise it marks up result and returns true.
    /// </summary>
    public bool CompareValues(Cell left, Cell right, Cell result)
    {
        if (left.DisplayStringValue == right.DisplayStringValue || left.StringValue == right.StringValue)
            return false;

        Style style = result.GetStyle();

        // An empty colour setting clears the fill pattern rather than leaving the existing fill in
        // place.
        if (_settings.MarkupSettings.ChangedCellValueColour == System.Drawing.Color.Empty)
            style.Pattern = BackgroundType.None;
        else
        {
            style.ForegroundColor = _settings.MarkupSettings.ChangedCellValueColour;
            style.Pattern = BackgroundType.Solid;
        }

        // Number format 0 is General, so the combined old-and-new text is shown as written.
        style.Number = 0;
        RightAlignIfNumberOrError(right, style);
        result.SetStyle(style);

        // One script drives both the cell text and its colouring, so the two always see the same
        // sequence of spans.
        var edits = BasicDiff(left, right);
        // If the script is Equal "c", DelIns "a"/"u", Equal "t", the cell gets "caut", with
        // deleted text placed before inserted text.
        result.PutValue(BasicDiff(edits));
        // put back trailing space
        if (result.IsErrorValue)
            result.PutValue($"{result.Value} ");

        // now characterise it
        DrawChangedValue(edits, result, right);

        return true;
    }

    // for numbers that are prefixed with a currency symbol, break them into prefix and numeric parts
    // in result. Not sure why we need to do this; presumably to match Excel redline results
    private static bool DistinctSymbols(Cell a, out char symbol)
    {
        // For a numeric cell showing "  £12.50" the symbol is '£'. Non-numeric cells, and numeric
        // cells whose display text is all whitespace, leave '\0' and return false.
        symbol = '\0';
        if (!a.IsNumericValue)
            return false;

        symbol = a.DisplayStringValue
            .SkipWhile(char.IsWhiteSpace)
            .FirstOrDefault();

        return symbol.IsAnyOf(CurrencySymbols);
    }

    /// <summary>
    /// A new array is built on each read of this property.
    /// </summary>
    private static char[] CurrencySymbols => ['$', '£', '€', '¥'];

    // compute an edit script between these two cell values
    private static EditScript BasicDiff(Cell a, Cell b)
    {
        // Two text values get a character-level diff; any other pair of value types is compared by
        // displayed strings.
        if (a.Value is string strA && b.Value is string strB)
            return SuffixAutomaton.BasicDiff(strA, strB);

        string sA = a.DisplayStringValue;
        string sB = b.DisplayStringValue;

        // Check for difference only in the currency symbol.
        // This is done primarily to match Excel's results, where such changes are treated as
        // any other change.
        if (DistinctSymbols(a, b, out EditScript? editsIfSameMagnitude))
            return editsIfSameMagnitude;

        // Without a currency prefix on both sides, the whole old display text is deleted and the
        // whole new one inserted, e.g. "12" to "15" gives one DelIns.
        EditScript edits = new();
        edits.AppendDelIns(sA, sB);

        return edits;
    }

    /// <summary>
    /// Returns true only when both cells are numeric and show a currency symbol first; the script
    /// then holds the symbol and the rest as separate spans.
    /// </summary>
    private static bool DistinctSymbols(Cell a, Cell b, [NotNullWhen(true)] out EditScript? edits)
    {
        if (!DistinctSymbols(a, out char symbolA) || !DistinctSymbols(b, out char symbolB))
        {
            edits = null;
            return false;
        }

        edits = new EditScript();
        // With different symbols, "$12" against "€15" yields DelIns "$"/"€", two spaces, then
        // DelIns "12"/"15", written as "$€  1215".
        if (symbolA == symbolB)
            edits.AppendEqual(symbolB + " ");
        else
        {
            edits.AppendDelIns(symbolA.ToString(), symbolB.ToString());
            edits.AppendEqual("  ");
        }

        // assuming single character symbol
        string remainingA = a.DisplayStringValue.TrimStart().Substring(1).Trim();
        // Substring(1) drops the symbol found by DistinctSymbols, and Trim removes any spaces
        // between it and the digits.
        string remainingB = b.DisplayStringValue.TrimStart().Substring(1).Trim();

        // The numeric part is always a delete plus insert, even when only the symbol changed.
        edits.AppendDelIns(remainingA, remainingB);

        return true;
    }

    /// <summary>
    /// Compares formula text by string equality; on a difference the change is cached and result is
    /// shaded.
    /// </summary>
    public bool CompareFormulas(Cell left, Cell right, Cell result)
    {
        string leftFormula = left.Formula;
        string rightFormula = right.Formula;
        if (leftFormula == rightFormula)
            return false;

        // cache formula changes, to match with note pictures later
        _formulaChangeCache.AddFormulaChange(left, right, result);

        // erase highlighting if cells contain rich text, but preserve it if not
        FontSetting[] savedCharacters = result.GetCharacters();
        Style style = result.GetStyle();

        // An empty colour leaves the existing shading untouched, unlike CompareValues, which
        // clears it.
        if (!_settings.MarkupSettings.ChangedCellFormulaColour.IsEmpty)
        {
            style.ForegroundColor = _settings.MarkupSettings.ChangedCellFormulaColour;
            style.Pattern = BackgroundType.Solid;
        }

        // The flag limits the update to shading, so fonts and alignment already on result are
        // kept.
        result.SetStyle(style, new StyleFlag { CellShading = true });

        // restore highlighting of changed part of value
        if (result.IsRichText())
            result.SetCharacters(savedCharacters);

        return true;
    }

    /// <summary>
    /// Positions in rowAlignments are used as result row indices, keeping only pairs with both
    /// sides, e.g. [both, left-only, both] yields rows 0 and 2. The cache handed on is the one
    /// CompareFormulas fills.
    /// </summary>
    public void AddFormulaChangeMessages(Worksheet worksheet, IEnumerable<MaybePair> rowAlignments)
    {
        // get result row indices corresponding to paired rows
        IEnumerable<int> rowResultIndices =
            rowAlignments
                .SelectWithIndex()
                .Where(p => p.Item1.Left != null && p.Item1.Right != null)
                .Select(p => p.Item2);

        _formulaChangeCache.AddFormulaChangeMessages(worksheet, rowResultIndices,
            _settings.FormulaChangeNotesVisible, _changeLog);
    }

    /// <summary>
    /// cell may be null; then alignment is left alone and null is written as the value. Only
    /// Deletion and Insertion are accepted.
    /// </summary>
    public void MarkupCellDelIns(CellOperationType operation, Cell? cell, Cell result)
    {
        Style style = result.GetStyle();

        // match original value if there was one
        if (cell != null)
            RightAlignIfNumberOrError(cell, style);

        switch (operation)
        {
            case CellOperationType.Deletion:
                MarkAsDeleted(style);
                break;

            case CellOperationType.Insertion:
                MarkAsInserted(style);
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(operation));
        }

        // Only font colour, underline, strike and shading are taken from the style; other
        // properties of result stay as they were.
        result.SetStyle(style, new StyleFlag
        {
            FontColor = true,
            FontUnderline = true,
            FontStrike = true,
            CellShading = true
        });

        // The displayed text is written, not the raw value, so a number appears as it was
        // formatted in its source cell, stored as a string.
        result.PutValue(cell?.DisplayStringValue);
    }

    private void MarkAsInserted(Style style)
    {
        style.Font.Color = InsertedTextStyle.TextColour;
        style.Font.Underline = InsertedTextStyle.ToUnderlineType();
        style.Font.StrikeType = InsertedTextStyle.ToTextStrikeType();

        // Fill is set only when a colour is configured; otherwise the cell keeps its current fill.
        if (!_settings.MarkupSettings.InsertedColumnColour.IsEmpty)
        {
            style.ForegroundColor = _settings.MarkupSettings.InsertedColumnColour;
            style.Pattern = BackgroundType.Solid;
        }
    }

    private void MarkAsDeleted(Style style)
    {
        style.Font.Color = DeletedTextStyle.TextColour;
        style.Font.Underline = DeletedTextStyle.ToUnderlineType();
        style.Font.StrikeType = DeletedTextStyle.ToTextStrikeType();

        if (!_settings.MarkupSettings.DeletedColumnColour.IsEmpty)
        {
            style.ForegroundColor =
                _settings.MarkupSettings.DeletedColumnColour;
            style.Pattern = BackgroundType.Solid;
        }
    }

    /// <summary>
    /// Flattens a script into cell text: unchanged spans as they are, each DelIns as deleted text
    /// followed at once by inserted text. Any other operation type throws.
    /// </summary>
    private static string BasicDiff(EditScript editScript)
    {
        return editScript
            .Select(e => e.Value switch
            {
                Equal equal => equal.Eq.ToString(),
                DelIns delins => delins.Del.ToString().Concat(delins.Ins.ToString()).StringConcat(),
                _ => throw new ArgumentOutOfRangeException(nameof(e), e, "unexpected edit operation")
            })
            .StringConcat();
    }

    // colour deleted and changed text
    //  problem - Aspose does not preserve existing colour of unchanged text. We have to handle this case as well
    private void DrawChangedValue(EditScript editScript, Cell cResult, Cell right)
    {
        // Every span takes its size and font name from the right cell, so the marked-up text
        // matches the new cell's font.
        Font rightFont = right.GetStyle().Font;

        // Offset into the result text, advanced by each span's length in the order
        // BasicDiff(EditScript) wrote them. Spans line up only because both walk the same script.
        int currentIndex = 0;

        foreach (Operation edit in editScript.Values)
        {
            switch (edit)
            {
                case Equal equal:
                {
                    // Case: unchanged value
                    int count = equal.Eq.Length;
                    var characterStyle = cResult.Characters(currentIndex, count);
                    characterStyle.Font.Size = rightFont.Size;

                    characterStyle.Font.Name = rightFont.Name;
                    // Unchanged text is forced to black instead of keeping any colour it had.
                    characterStyle.Font.Color = System.Drawing.Color.Black;

                    currentIndex += count;
                    break;
                }

                case DelIns delIns:
                {
                    // Case: deleted substring first part
                    int count = delIns.Del.Length;
                    // For "caut", Equal "c" covers index 0, deleted "a" index 1, inserted "u"
                    // index 2, and Equal "t" index 3.
                    var styleDeletion = cResult.Characters(currentIndex, count);
                    styleDeletion.Font.Size = rightFont.Size;
                    styleDeletion.Font.Name = rightFont.Name;
                    styleDeletion.Font.Color = DeletedTextStyle.TextColour;
                    styleDeletion.Font.Underline = DeletedTextStyle.ToUnderlineType();
                    styleDeletion.Font.StrikeType = DeletedTextStyle.ToTextStrikeType();
                    currentIndex += count;

                    // added part
                    int count1 = delIns.Ins.Length;
                    var styleAddition = cResult.Characters(currentIndex, count1);
                    styleAddition.Font.Size = rightFont.Size;
                    styleAddition.Font.Name = rightFont.Name;
                    styleAddition.Font.Color = InsertedTextStyle.TextColour;
                    styleAddition.Font.Underline = InsertedTextStyle.ToUnderlineType();
                    styleAddition.Font.StrikeType = InsertedTextStyle.ToTextStrikeType();

                    currentIndex += count1;

                    break;
                }
            }
        }
    }

    // numbers are right-aligned; errors are displayed as centre-aligned, but we want them to be
    // right aligned like numbers
    private static void RightAlignIfNumberOrError(Cell a, Style styleT)
    {
        // Only cells whose own alignment is General are changed; an explicit alignment on the
        // source cell is kept.
        if ((a.IsNumericValue || a.IsErrorValue)
            && a.GetStyle().HorizontalAlignment == TextAlignmentType.General)
        {
            styleT.HorizontalAlignment = TextAlignmentType.Right;
        }
    }
}
