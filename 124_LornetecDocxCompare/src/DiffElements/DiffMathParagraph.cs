/*
 * Renders a compared math paragraph (m:oMathPara) as XML through ToXElements. A deletion or
 * insertion clones the whole paragraph and wraps every m:r inside it in w:del or w:ins with the
 * configured revision attributes. A match passes both sides to XElementComparer, which runs a
 * nested comparison across the left, right and revision parts. The comparer's result is then
 * reordered so the paragraph properties come first.
 */
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.DiffElements;

internal sealed class DiffMathParagraph : DiffElement
{
	private DiffMathParagraph(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
		: base(children, leftParent, rightParent, changeType)
	{
	}

	public static DiffMathParagraph From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
	{
		return new DiffMathParagraph(null, leftParent, rightParent, changeType);
	}

	protected override XElement ToXElement(ComparisonState state)
	{
		// Always throws; callers must use ToXElements.
		throw new NotSupportedException();
	}

	public override IEnumerable<XElement> ToXElements(ComparisonState state)
	{
		return ChangeType switch
		{
			ChangeType.Delete => DeleteMathParagraphContents(LeftParent.AssertNotNull(), state),
			ChangeType.Insert => InsertMathParagraphContents(RightParent.AssertNotNull(), state),
			ChangeType.Match => CompareMathParagraph(LeftParent.AssertNotNull(), RightParent.AssertNotNull(), state),
			_ => throw new InvalidCaseException(ChangeType),
		};
	}

	private static IEnumerable<XElement> DeleteMathParagraphContents(IReadOnlyXElement mathParagraph, ComparisonState state)
	{
		Assert.That(mathParagraph.Name == XNames.M.oMathPara, "expected a math paragraph element");
		// A plain Clone is used here, with no relationship update between parts.
		var newMath = mathParagraph.Clone();
		// The runs are materialised before the loop, because each iteration moves a run under a
		// new parent.
		foreach (var run in newMath.Descendants(XNames.M.r).ToList())
		{
			var del = new XElement(XNames.W.del, state.ConfigHelper.GetRevisionAttributes());
			run.ReplaceWith(del);
			del.Add(run);
		}

		yield return newMath;
	}

	private static IEnumerable<XElement> InsertMathParagraphContents(IReadOnlyXElement mathParagraph, ComparisonState state)
	{
		Assert.That(mathParagraph.Name == XNames.M.oMathPara, "expected a math paragraph element");
		var newMath = mathParagraph.Clone();
		foreach (var run in newMath.Descendants(XNames.M.r).ToList())
		{
			var ins = new XElement(XNames.W.ins, state.ConfigHelper.GetRevisionAttributes());
			run.ReplaceWith(ins);
			ins.Add(run);
		}

		yield return newMath;
	}

	private static IEnumerable<XElement> CompareMathParagraph(IReadOnlyXElement leftMathParagraph, IReadOnlyXElement rightMathParagraph, ComparisonState state)
	{
		// Both inputs must be oMathPara elements, and the asserts fire only when the sequence is
		// enumerated.
		Assert.That(leftMathParagraph.Name == XNames.M.oMathPara, "left math paragraph not a M.oMathPara");
		Assert.That(rightMathParagraph.Name == XNames.M.oMathPara, "right math paragraph not a M.oMathPara");
		// The left and right parts must both exist. The comparer returns a single merged oMathPara
		// that already carries the revision markup.
		var result = XElementComparer.Compare(leftMathParagraph, rightMathParagraph, state.PartContext.LeftPart.AssertNotNull(),
			state.PartContext.RightPart.AssertNotNull(), state.PartContext.RevisionPart, state);
		// The merged result may not keep m:oMathParaPr as its first child, but Office Math markup
		// expects it first. For example, if the children are oMath, oMathParaPr, oMath, the
		// properties element is detached and re-added so the order becomes oMathParaPr, oMath,
		// oMath.
		var oMathParaPr = result.Element(XNames.M.oMathParaPr);
		// Nothing changes when the properties element is missing or is already the first node.
		if (oMathParaPr is not null && result.FirstNode != oMathParaPr)
		{
			oMathParaPr.Remove();
			result.AddFirst(oMathParaPr);
		}

		yield return result;
	}
}
