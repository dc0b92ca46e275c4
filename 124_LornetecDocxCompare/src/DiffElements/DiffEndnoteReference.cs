/*
 * Builds the diff element for an endnote reference. When it is turned into XML, it records the
 * reference's endnote id in the comparison state's endnote lists according to the change type,
 * then returns a clone of the reference element.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Format.Ids;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
	internal class DiffEndnoteReference : DiffElement
	{
		private DiffEndnoteReference(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent,
			ChangeType changeType)
			: base(children, leftParent, rightParent, changeType)
		{
		}

		public static DiffEndnoteReference From(IDifferenceAtom differenceAtom, int depth)
		{
			// depth selects the ancestor that holds the reference on each side; a side with no
			// atom, as in an insert or delete, gets a null parent.
			var leftEndnote = differenceAtom.LeftAtom?.Ancestors[depth];
			var rightEndnote = differenceAtom.RightAtom?.Ancestors[depth];

			return new DiffEndnoteReference(null, leftEndnote, rightEndnote, differenceAtom.ChangeType);
		}

		protected override XElement ToXElement(State.ComparisonState state)
		{
			switch (ChangeType)
			{
				case ChangeType.Match:
					var left = EndnoteId.From(LeftParent.AssertNotNull());
					var right = EndnoteId.From(RightParent.AssertNotNull());

					// A match records the left and right ids as a pair and outputs the right
					// element; delete and insert record only the one id they have and output that
					// side's element.
					state.EndnotesState.MatchingReferences.Add((left, right));

					return (RightParent.AssertNotNull()).Clone();

				case ChangeType.Delete:

					var deletedId = EndnoteId.From(LeftParent.AssertNotNull());
					state.EndnotesState.DeletedReferences.Add(deletedId);
					return LeftParent.AssertNotNull().Clone();
				case ChangeType.Insert:

					var inserted = EndnoteId.From(RightParent.AssertNotNull());
					state.EndnotesState.InsertedReferences.Add(inserted);

					return RightParent.AssertNotNull().Clone();

				default:
					throw new InvalidCaseException(ChangeType);
			}
		}
	}
}
