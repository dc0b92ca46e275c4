/*
 * Holds an atom on the right side only, also exposed as Atom, and reports its right change as
 * Inserted.
 */
namespace Lornetec.Html.Compare.Comparison.RunContent;

using Lornetec.Html.Model.Elements;

internal sealed record InnerInsAtom : MoveAtom
{
    public InnerInsAtom(IAtom Atom) : base(
        Left: default,
        Right: Atom)
    {
        this.Atom = Atom;
    }

    public IAtom Atom { get; init; }

    public override ChangeType RightChangeType => ChangeType.Inserted;
}
