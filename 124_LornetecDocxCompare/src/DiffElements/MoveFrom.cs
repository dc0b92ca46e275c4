/*
 * Marks child diff elements as the cut side of a move (ChangeType.Cut) and renders them as one
 * w:moveFrom element with revision attributes. Its content is the output of every child, in order.
 * Instances come only from From, with no parents.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class MoveFrom : DiffElement
    {
        private MoveFrom(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent)
            : base(children, leftParent, rightParent, ChangeType.Cut)
        {
        }

        public static MoveFrom From(IEnumerable<IDiffElement> children)
        {
            return new MoveFrom(children, null, null);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            return new XElement(
                XNames.W.moveFrom,
                state.ConfigHelper.GetRevisionAttributes(),
                Children?.SelectMany(c => c.ToXElements(state)).ToList()
            );
        }
    }
}
