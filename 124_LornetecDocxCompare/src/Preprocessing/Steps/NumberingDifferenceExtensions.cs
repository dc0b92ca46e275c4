/*
 * Merges a run of numbering differences into one and classifies a difference by which sides still
 * carry numbering.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format.Numbering;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

public static class NumberingDifferenceExtensions {
  /// <summary>
  /// Later entries win per side: flattening {Left=A} then {Right=B} gives {Left=A, Right=B}, and an
  /// empty sequence gives a difference with both sides null.
  /// </summary>
  public static NumberingDifference Flatten(this IEnumerable<NumberingDifference> numDiffs) {
    return numDiffs.Aggregate(new NumberingDifference(),
      (agg, next) => new NumberingDifference {
        Left = next.Left ?? agg.Left,
        Right = next.Right ?? agg.Right,
      });
  }

  /// <summary>
  /// Only the null/non-null state of each side matters here; the numbering values themselves are
  /// not compared.
  /// </summary>
  public static ChangeType? AsChangeType(this NumberingDifference numDiff) {
    switch (numDiff.Left) {
      case null when numDiff.Right == null:
        return null;
      case null:
        return ChangeType.Insert;
      case not null when numDiff.Right == null:
        return ChangeType.Delete;
      default:
        return ChangeType.Match;
    }
  }
}
