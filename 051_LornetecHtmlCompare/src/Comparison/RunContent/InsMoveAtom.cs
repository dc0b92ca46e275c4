/*
 * Holds a right-side atom with an empty left side and reports the right change as Inserted.
 */
namespace Lornetec.Html.Compare.Comparison.RunContent;

using Lornetec.Html.Model.Elements;

internal sealed record InsMoveAtom : MoveAtom
{
    public InsMoveAtom(IAtom Right) : base(
        Left: default,
        Right: Right)
    {
    }

    public override ChangeType RightChangeType => ChangeType.Inserted;
}
