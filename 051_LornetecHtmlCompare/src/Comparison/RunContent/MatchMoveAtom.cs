/*
 * Pairs a left and a right atom as one move, reporting the left change as MovedStart and the right
 * as MovedEnd.
 */
namespace Lornetec.Html.Compare.Comparison.RunContent;

using Lornetec.Html.Model.Elements;

internal sealed record MatchMoveAtom : MoveAtom
{
    public MatchMoveAtom(IAtom Left, IAtom Right) : base(
        Left: Left,
        Right: Right)
    {
    }

    public override ChangeType LeftChangeType => ChangeType.MovedStart;

    public override ChangeType RightChangeType => ChangeType.MovedEnd;
}
