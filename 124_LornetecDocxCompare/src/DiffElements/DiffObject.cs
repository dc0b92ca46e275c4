/*
 * Produces the output element for an embedded object that is kept, inserted or deleted, with no
 * children of its own. A kept or inserted object is a clone of the right element. A deleted one is
 * cloned from the left, with its relationships carried from the left part into the revision part.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffObject : DiffElement
    {
        private DiffObject(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
            : base (children, leftParent, rightParent, changeType)
        {
        }
        
        public static DiffObject From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
        {
            return new DiffObject(children: null, leftParent, rightParent, changeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            switch (ChangeType)
            {
                case ChangeType.Match:
                case ChangeType.Insert:
                    return RightParent.AssertNotNull().Clone();
                case ChangeType.Delete:
                    var leftParentClone = DocxUtils.CloneElementAndUpdateRelationships(LeftParent.AssertNotNull(),
                        state.PartContext.LeftPart,
                        state.PartContext.RevisionPart,
                        true);
                    // Only the first w:control descendant is renamed, so a name of "Button1"
                    // becomes "deleted_Button1". Without a control or a name attribute, the clone
                    // is returned unchanged.
                    var controlElement = leftParentClone.Descendants(XNames.W.control).FirstOrDefault();
                    var controlName = controlElement?.Attribute(XNames.W.name);
                    controlName?.SetValue($"deleted_{controlName.Value}");
                    return leftParentClone;
                default:
                    throw new InvalidCaseException(ChangeType);
            }
        }
    }
}
