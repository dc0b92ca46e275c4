/*
 * Marks child diff elements as the pasted side of a move (ChangeType.Paste), mirroring MoveFrom,
 * and renders them as a single w:moveTo element with revision attributes from the state's config
 * helper. Its content is the rendering of all children in order, and instances come only from
 * From, with no parents.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class MoveTo : DiffElement
    {
        private MoveTo(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent)
            : base(children, leftParent, rightParent, ChangeType.Paste)
        {
        }

        public static MoveTo From(IEnumerable<IDiffElement> children)
        {
            return new MoveTo(children, null, null);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            return new XElement(
                XNames.W.moveTo,
                state.ConfigHelper.GetRevisionAttributes(),
                Children?.SelectMany(c => c.ToXElements(state)).ToList()
            );
        }
    }
}
