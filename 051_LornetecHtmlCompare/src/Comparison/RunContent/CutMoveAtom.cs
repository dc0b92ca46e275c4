/*
 * Pairs a left atom with an empty right side, reporting the left change as MovedStart.
 */
namespace Lornetec.Html.Compare.Comparison.RunContent;

using Lornetec.Html.Model.Elements;

internal sealed record CutMoveAtom : MoveAtom
{
    public CutMoveAtom(IAtom Left) : base(
        Left: Left,
        Right: default)
    {
    }

    public override ChangeType LeftChangeType => ChangeType.MovedStart;
}
