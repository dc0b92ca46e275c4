using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Aspose.Cells;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xlsx.ChangeList;
using Lornetec.Xlsx.ChangeList.Events;

namespace Lornetec.Xlsx.Redline.Comparison;

/// <summary>
///  Caches formula changes for later application to worksheets.
/// </summary>
/// <remarks>
///  Stores formula modifications in memory until <see cref="AddFormulaChangeMessages" /> applies them to the target
///  worksheet.
/// </remarks>
internal class FormulaChangeCache
{
  /// <summary>
  /// Maps a formula change key (before/after formulas and column) to the row ranges where it occurs.
  /// </summary>
  /// <remarks>
  /// Used to merge consecutive rows with identical formula changes into single messages.
  /// </remarks>
  private readonly Dictionary<Key, List<Range>> _cachePosition = new();
  
  /// <summary>
  /// Maps a message candidate (key, row) to the formatted change description.
  /// </summary>
  private readonly Dictionary<MessageCandidate, string> _messageCache = new();

  /// <summary>
  /// Caches a formula modification for later insertion as a change message.
  /// </summary>
  /// <param name="left">The cell in the older version.</param>
  /// <param name="right">The cell in the newer version.</param>
  /// <param name="result">
  /// The cell in the diff result whose position determines where the change is reported.
  /// </param>
  /// <remarks>
  /// When the same formula change appears in consecutive rows at the same column, the change is extended rather
  /// than duplicated.
  /// </remarks>
  public void AddFormulaChange(Cell left, Cell right, Cell result)
  {
    // R1C1 notation writes relative references as offsets, so a formula filled down a column reads
    // the same on every row and those rows share one key.
    var key = new Key(left.R1C1Formula, right.R1C1Formula, result.Column);
    var row = result.Row;
    if (!_cachePosition.TryGetValue(key, out var ranges))
    {
      _cachePosition[key] = [new Range(row, row)];
      var messageData = new MessageCandidate(key, row);
      // Messages are stored only for the row that starts a range; later rows in the range reuse
      // it.
      _messageCache[messageData] = FormulaChangeMessage(left, right);
      return;
    }

    var previous = ranges.Last();
    // Only a row directly after the last range extends it, so rows must arrive in ascending order
    // per key to group.
    if (row == previous.End + 1)
    {
      // Update Range
      ranges[^1] = previous with { End = row };
    }
    else
    {
      ranges.Add(new Range(row, row));
      var messageData = new MessageCandidate(key, row);
      // This row starts a new range, so it needs its own message; MergeRanges relies on Start
      // being a key in _messageCache.
      _messageCache[messageData] = FormulaChangeMessage(left, right);
    }
  }

  /// <summary>
  /// Writes one note, border outline and log entry per merged range. Call after all changes are
  /// cached.
  /// </summary>
  public void AddFormulaChangeMessages(Worksheet sheet, IEnumerable<int> editedRows, bool notesVisible,
    WorksheetLog changeLog)
  {
    HashSet<int> editedRowSet = editedRows.ToHashSet();
    foreach (var (key, ranges) in _cachePosition)
    {
      var mergedRanges = MergeRanges(ranges, editedRowSet);
      foreach (var range in mergedRanges)
      {
        // A merged range keeps the Start of its first range, whose message was stored when that
        // range began.
        var candidate = new MessageCandidate(key, range.Start);
        
        var commentIdx = sheet.Comments.Add(range.Start, key.Column);
        var comment = sheet.Comments[commentIdx];
        comment.Note = _messageCache[candidate];
        comment.AutoSize = true;
        comment.IsVisible = notesVisible;

        ApplyFormulaMessageIndentationStyle(sheet, key.Column, range);

        // Add log entries
        var editScope = EditScope.CellRange(new EditScope.CellRef(key.Column, range.Start),
          1, unchecked((uint)(range.End - range.Start + 1)));
        changeLog.ModifyFormula(editScope);
      }
    }
  }

  /// <summary>
  /// Merges consecutive ranges that are separated only by edited rows.
  /// </summary>
  /// <param name="ranges">A list of row ranges with the same formula change.</param>
  /// <param name="editedRows">A set of edited rows.</param>
  private static IEnumerable<Range> MergeRanges(List<Range> ranges, HashSet<int> editedRows)
  {
    using var enumerator = ranges.GetEnumerator();
    // Every cached key holds at least one range, so the first MoveNext always succeeds.
    enumerator.MoveNext();
    var current = enumerator.Current.AssertNotNull();
    while (enumerator.MoveNext())
    {
      var next = enumerator.Current;
      var nextStart = next.Start;
      // Adjacent rows were already joined when cached, so at least one row always separates two
      // ranges.
      Assert.That(current.End + 1 < nextStart, "current.End + 1 < next.Start");
      var before = current.End + 1;
      // Example: current 3..5 and next 8..9 check rows 6 and 7; if both are edited the result is
      // 3..9.
      var count = nextStart - current.End - 1;
      if (Enumerable.Range(before, count).All(editedRows.Contains))
      {
        // If all rows between the two non-edited ranges are edited rows, then we merge them into one message.
        current = current with { End = next.End };
      }
      else
      {
        yield return current;
        current = next;
      }
    }

    yield return current;
  }

  private static void ApplyFormulaMessageIndentationStyle(Worksheet sheet, int column, Range range)
  {
    // A single-row range gets all four borders. The flags limit which parts of the style are
    // applied to the cell.
    ApplyColumnBorderStyle(sheet.Cells[range.Start, column], new StyleFlag { TopBorder = true }, BorderType.TopBorder);
    foreach (var row in range)
    {
      ApplyColumnBorderStyle(sheet.Cells[row, column], new StyleFlag { LeftBorder = true, RightBorder = true },
        [BorderType.LeftBorder, BorderType.RightBorder]);
    }

    ApplyColumnBorderStyle(sheet.Cells[range.End, column], new StyleFlag { BottomBorder = true },
      BorderType.BottomBorder);
  }

  private static void ApplyColumnBorderStyle(Cell cell, StyleFlag flags, params BorderType[] borderTypes)
  {
    var style = new CellsFactory().CreateStyle();

    foreach (var border in borderTypes)
      style.SetBorder(border, CellBorderType.Thick, Color.Red);

    cell.SetStyle(style, flags);
  }

  private static string FormulaChangeMessage(Cell a, Cell b)
  {
    return $"Formula Change\nPrevious:\n{a.Formula}\nCurrent:\n{b.Formula}";
  }

  /// <summary>
  /// A range of rows in the same column.
  /// </summary>
  /// <remarks>
  /// We use a custom type for extra semantics. We could alternatively use a tuple.
  /// </remarks>
  private record Range(int Start, int End) : IEnumerable<int>
  {
    public void Deconstruct(out int start, out int end)
    {
      start = Start;
      end = End;
    }

    /// <summary>
    /// Inclusive of both ends, so Start == End gives 1.
    /// </summary>
    private int Count => End - Start + 1;

    public IEnumerator<int> GetEnumerator()
    {
      return Enumerable.Range(Start, Count).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }

  /// <summary>
  ///  Key for formula change grouping.
  /// </summary>
  /// <remarks>
  /// Changes with the same key can be grouped together if they are on consecutive rows.
  /// </remarks>
  private record Key(string LeftFormula, string RightFormula, int Column);

  /// <summary>
  /// Candidate for a formula change message.
  /// </summary>
  private record MessageCandidate(Key Key, int Row);
}
