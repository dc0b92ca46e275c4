/*
 * Holds a right-side atom with an empty left side and reports the right change as MovedEnd.
 */
namespace Lornetec.Html.Compare.Comparison.RunContent;

using Lornetec.Html.Model.Elements;

internal sealed record PasteMoveAtom : MoveAtom
{
    public PasteMoveAtom(IAtom Right) : base(
        Left: default,
        Right: Right)
    {
    }

    public override ChangeType RightChangeType => ChangeType.MovedEnd;
}
