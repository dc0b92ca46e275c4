/*
 * Pairs a left and a right atom from a diff. Which side is null decides whether the pair is
 * deleted, inserted or unchanged.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Comparison.RunContent;

[ExcludeFromCodeCoverage]
internal sealed record DiffAtom(
  IAtom? Left,
  IAtom? Right
) {
  public ChangeType ChangeType {
    get {
      return (Left is null, Right is null) switch {
        (true, true) => throw new InvalidCaseException("both atoms are null"),
        (false, true) => ChangeType.Deleted,
        (true, false) => ChangeType.Inserted,
        (false, false) => ChangeType.Unchanged
      };
    }
  }

  /// <summary>
  /// Prefers the right atom, so an unchanged pair shows its right side, and falls back to the left
  /// when there is no right.
  /// </summary>
  public IAtom SignificantAtom {
    get => (Right ?? Left).AssertNotNull();
  }

  /// <summary>
  /// Text atoms print their encoding character, tagged del or ins when changed; other atoms use
  /// their own ToString.
  /// </summary>
  public override string ToString() {
    return SignificantAtom is TextAtom text ? ChangeType switch {
      ChangeType.Unchanged => $"{text.Encoding}",
      ChangeType.Deleted => $"{text.Encoding} (del)",
      ChangeType.Inserted => $"{text.Encoding} (ins)",
      _ => base.ToString() ?? string.Empty
    } : SignificantAtom.ToString() ?? string.Empty;
  }
}
