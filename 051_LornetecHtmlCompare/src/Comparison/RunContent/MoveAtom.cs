using System.Diagnostics.CodeAnalysis;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Html.Compare.Comparison.RunContent;

/// <summary>
/// Pairs the left and right atoms of a move; a subclass overrides the change type of each side it
/// carries.
/// </summary>
[ExcludeFromCodeCoverage]
internal abstract record MoveAtom(
  IAtom? Left,
  IAtom? Right
) {
  /// <summary>
  /// Change type of left side atom, from the raw perspective.
  /// Throws if Left is null.
  /// </summary>
  public virtual ChangeType LeftChangeType {
    get {
      Assert.That(Left is null, "Left is null");
      // The base getter always throws; a subclass that sets Left must override it.
      throw new System.InvalidOperationException("LeftChangeType invalid with null Left atom");
    }
  }

  /// <summary>
  /// Change type of right side atom, from the raw perspective.
  /// Throws if Right is null.
  /// </summary>
  public virtual ChangeType RightChangeType {
    get {
      Assert.That(Right is null, "Right is null");
      throw new System.InvalidOperationException("RightChangeType invalid with null Right atom");
    }
  }

  /// <summary>
  /// Returns the left side atom projected into raw perspective. Returns null if no Left.
  /// </summary>
  public ProjectedMove? AsLeft() {
    // Checked first, so a missing side gives null instead of reaching a throwing getter.
    if(Left is null) {
      return null;
    }

    return new ProjectedMove(Left, LeftChangeType);
  }

  /// <summary>
  /// Returns the right side atom projected into raw perspective. Returns null if no Right.
  /// </summary>
  public ProjectedMove? AsRight() {
    if(Right is null) {
      return null;
    }

    return new ProjectedMove(Right, RightChangeType);
  }
}
