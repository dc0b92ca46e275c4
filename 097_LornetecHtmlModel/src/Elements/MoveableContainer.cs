/*
 * Revisable container that can additionally be marked as cut (MoveFrom) or pasted (MoveTo) through
 * its change type.
 */
namespace Lornetec.Html.Model.Elements
{
    public abstract class MoveableContainer : RevisableContainer, IMoveable
    {
        protected MoveableContainer(Attributes attributes) : base(attributes)
        {
            
        }

        public void SetCut() => ChangeType = ChangeType.MoveFrom;

        public void SetPaste() => ChangeType = ChangeType.MoveTo;
    }
}
