/*
 * Base for containers that store a change type. Clones keep the change type, and the cascading
 * setters mark the container and every revisable descendant.
 */
using System.Linq;

namespace Lornetec.Html.Model.Elements
{
    public abstract class RevisableContainer : HtmlContainer, IRevisable
    {
        private ChangeType changeType;

        protected RevisableContainer(Attributes attributes) : base(attributes) { }

        public override HtmlElement Clone()
        {
            // The cast relies on base.Clone returning the same runtime type. The change type is
            // then copied onto the clone explicitly.
            var container = (RevisableContainer) base.Clone();

            container.ChangeType = ChangeType;

            return container;
        }

        public ChangeType ChangeType
        {
            get => changeType;
            protected set => changeType = value;
        }

        public void SetMatched() => ChangeType = ChangeType.Match;

        public void SetDeleted() => ChangeType = ChangeType.Delete;
        
        public void SetDeletedCascading()
        {
            // DescendantsAndSelf includes this container, so it is marked too. Each element found
            // is marked with its own non-cascading setter, so nested levels are not walked again.
            foreach (var revisable in DescendantsAndSelf().OfType<IRevisable>())
            {
                revisable.SetDeleted();
            }
        }
        public void SetInserted() => ChangeType = ChangeType.Insert;
        
        public void SetInsertedCascading()
        {
            foreach (var revisable in DescendantsAndSelf().OfType<IRevisable>())
            {
                revisable.SetInserted();
            }
        }
    }
}
