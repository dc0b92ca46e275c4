/*
 * A move atom with only a left side, and that side counts as deleted.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.RunContent;

[ExcludeFromCodeCoverage]
internal sealed record DelMoveAtom(IAtom Left): MoveAtom(Left, null) {
  public override ChangeType LeftChangeType => ChangeType.Deleted;
}
