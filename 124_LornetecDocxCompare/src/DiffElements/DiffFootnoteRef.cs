/*
 * Builds the diff element for a footnote reference mark and emits a new footnoteRef element that
 * carries the numbering of each side present. The left numbering value becomes the previous-number
 * attribute and the right value becomes the current-number attribute. A deleted mark therefore
 * carries only the former, and an inserted mark only the latter.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
	internal class DiffFootnoteRef : DiffElement
	{
		private DiffFootnoteRef(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent,
			ChangeType changeType)
			: base(children, leftParent, rightParent, changeType)
		{
		}

		public static DiffFootnoteRef From(IDifferenceAtom differenceAtom)
		{
			// Unlike the endnote reference, the atom's own element is used here, not an ancestor.
			var left = differenceAtom.LeftAtom?.Element;
			var right = differenceAtom.RightAtom?.Element;
			return new DiffFootnoteRef(null, left, right, differenceAtom.ChangeType);
		}

		protected override XElement ToXElement(ComparisonState state)
		{
			// Always throws; output comes only from ToXElements.
			throw new InvalidOperationException("Footnote references are produced through ToXElements.");
		}

		public override IEnumerable<XElement> ToXElements(ComparisonState state)
		{
			// A new element is built rather than cloning either side, so only the numbering
			// attributes copied below carry over.
			var newElm = new XElement(XNames.W.footnoteRef);

			if (LeftParent?.Attribute(DR.numberingValue) is not null)
			{
				newElm.SetAttributeValue(DR.previousNumberingValue, LeftParent.Attribute(DR.numberingValue).Value);
			}

			if (RightParent?.Attribute(DR.numberingValue) is not null)
			{
				newElm.SetAttributeValue(DR.currentNumberingValue, RightParent.Attribute(DR.numberingValue).Value);
			}

			yield return newElm;
		}
	}
}
