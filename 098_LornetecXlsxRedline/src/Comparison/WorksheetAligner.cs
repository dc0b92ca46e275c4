/*
 * Pairs the worksheets of two workbooks for comparison, yielding each sheet on the left, the right
 * or both. Sheets with the same lowercased name pair directly. The remaining sheets are compared
 * by a text sample from their top-left corner, and a strong enough non-crossing match counts as a
 * rename. Pairings then walks the right workbook in order, giving unmatched sheets a null partner.
 */
namespace Lornetec.Xlsx.Redline.Comparison;


using global::Aspose.Cells;

using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;

internal static class WorksheetAligner
{
  public static IEnumerable<(Worksheet? left, Worksheet? right)> Align(Workbook left, Workbook right)
  {
    var leftNames  = Names(left).ToList();
    var rightNames = Names(right).ToList();

    // Only names found on both sides pair directly; every other sheet goes to the text matching
    // below.
    var commonNames = leftNames.Intersect(rightNames).ToHashSet();

    var leftNamesLeftover  = leftNames.Except(commonNames).ToList();
    var rightNamesLeftover = rightNames.Except(commonNames).ToList();

    var fromRightNames = rightNamesLeftover.Select(name => right.Worksheets[name]).Select(SheetText).ToArray();
    var fromLeftNames  = leftNamesLeftover.Select(name => left.Worksheets[name]).Select(SheetText).ToArray();

    // Keyed by right name so Pairings can look up a right sheet's left counterpart while it walks
    // the right workbook.
    var renamedSheets = StringDiffMatching.FindMaximalNonCrossingMatching(fromLeftNames, fromRightNames)
                          .Where(MeetsRenameCriteria)
                          .ToDictionary(
                            m => rightNamesLeftover[m.RightIndex],
                            m => leftNamesLeftover[m.LeftIndex]
                          );

    return Pairings(left, right, commonNames, renamedSheets);

    bool MeetsRenameCriteria(MatchingEdge m)
    {
      // The matched text must exceed both a quarter of the longer sample and 50 characters;
      // samples of 400 and 120 need more than 100, samples of 80 and 60 need more than 50.
      var minRequiredTextMatchLen = Math.Max(Math.Max(m.LeftTextLen, m.RightTextLen) * 0.25f, 50);

      return m.MatchingTextLen > minRequiredTextMatchLen;
    }
  }

  static IEnumerable<(Worksheet?, Worksheet?)> Pairings(
    Workbook left, Workbook right,
    HashSet<string> commonNames, Dictionary<string, string> renamedSheets
  )
  {
    // Left sheets that are neither common nor renamed have no partner and are emitted with a null
    // right side.
    var leftOnly = Names(left).Where(name => !commonNames.Contains(name))
                              .Where(name => !renamedSheets.ContainsValue(name));

    using var leftSeq = leftOnly.GetEnumerator();
    foreach (var rightName in Names(right))
    {
      string leftName;

      if (commonNames.Contains(rightName))
        leftName = rightName;
      else if (renamedSheets.TryGetValue(rightName, out var name))
        leftName = name;
      else
        leftName = string.Empty;

      if (leftName == string.Empty)
      {
        // NOTE: Added only on right.
        yield return (null, right.Worksheets[rightName]);
        continue;
      }

      while (leftSeq.MoveNext() && leftSeq.Current != leftName)
        // NOTE: Entries that we didn't find a pairing for.
        yield return (left.Worksheets[leftSeq.Current], null);

      // NOTE: Alignment
      yield return (left.Worksheets[leftName], right.Worksheets[rightName]);
    }

    // NOTE: Remains only on the left
    while (leftSeq.MoveNext()) yield return (left.Worksheets[leftSeq.Current], null);
  }

  /// <summary>
  /// Lowercased so names differing only in case count as the same sheet.
  /// </summary>
  static IEnumerable<string> Names(Workbook workbook) { return workbook.Worksheets.Select(ws => ws.Name.ToLowerInvariant()); }

  static string SheetText(Worksheet ws)
  {
    // Samples up to the first 10 rows, dropping rows that have no text.
    var firstRows = Enumerable.Range(0, 10).Select(r => RowAsString(ws, r)).Where(r => !string.IsNullOrEmpty(r)).ToList();

    var first = firstRows.FirstOrDefault() ?? string.Empty;

    var rest = firstRows.Skip(1);

    // Repeating the first non-empty row three times gives it more weight in the matching; rows
    // "Q1" and "Sales" give "Q1 Q1 Q1 Sales", and a sheet with no text gives only separators.
    return Enumerable.Repeat(first, 3).Concat(rest).StringJoin(" ");
  }

  static string RowAsString(Worksheet ws, int row)
  {
    // Only string-valued cells count; numbers, dates and empty cells become empty strings and are
    // filtered out below.
    var cells = Enumerable.Range(0, 10).Select(c => ws.Cells[row, c].Value as string ?? string.Empty);

    return cells.Where(s => !string.IsNullOrWhiteSpace(s)).StringJoin(" ");
  }
}
