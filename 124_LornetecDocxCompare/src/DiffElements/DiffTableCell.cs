/*
 * Turns a table cell that exists on only one side into a tracked-change cell: an inserted cell is
 * built from the right element and a deleted cell from the left. Both paths build a fresh w:tc,
 * copy w:tcPr unchanged and pass every other child to XElementInserter or XElementDeleter, along
 * with that side's part and the revision part from the comparison state. Only Insert and Delete
 * are handled.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffTableCell : DiffElement
    {
        private DiffTableCell(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent,
                              IReadOnlyXElement rightParent, string type, ChangeType changeType)
            : base(children, leftParent, rightParent, changeType, type)
        {
        }

        public static DiffTableCell From(IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType, XName xName)
        {
            // The element's local name becomes the base type, and the cell starts with no
            // children.
            return new DiffTableCell(children: null, leftParent, rightParent, xName.LocalName, changeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            switch (ChangeType)
            {
                case ChangeType.Insert:
                    return InsertCell(state);
                case ChangeType.Delete:
                    return DeleteCell(state);
                // Match and any other change type raise InvalidCaseException here.
                default:
                    throw new InvalidCaseException(ChangeType);
            }
        }

        private XElement InsertCell(ComparisonState state)
        {
            var result = new XElement(XNames.W.tc);
            // An inserted cell must have a right element; AssertNotNull enforces that before
            // enumerating.
            foreach (var element in RightParent.AssertNotNull().Elements())
            {
                // Cell properties are copied without marking, so only the cell content carries
                // revision marks.
                if (element.Name == XNames.W.tcPr)
                {
                    result.Add(element);
                }
                else
                {
                    var insert = XElementInserter.Insert(element,
                                                         state.PartContext.RightPart.AssertNotNull(),
                                                         state.PartContext.RevisionPart,
                                                         state);
                    result.Add(insert);
                }
            }

            return result;
        }

        private XElement DeleteCell(ComparisonState state)
        {
            var result = new XElement(XNames.W.tc);
            // A deleted cell must have a left element, and its content is resolved against the
            // left part.
            foreach (var element in LeftParent.AssertNotNull().Elements())
            {
                if (element.Name == XNames.W.tcPr)
                {
                    result.Add(element);
                }
                else
                {
                    var deleted = XElementDeleter.Delete(element, 
                                                         state.PartContext.LeftPart.AssertNotNull(),
                                                         state.PartContext.RevisionPart, 
                                                         state);
                    result.Add(deleted);
                }
            }

            return result;
        }
    }
}
