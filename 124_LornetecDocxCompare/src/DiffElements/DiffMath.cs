/*
 * Renders a compared math zone (m:oMath) as revision-marked XML through ToXElements, which chooses
 * by change type. A deletion copies the left zone and wraps each math run in w:del, and an
 * insertion copies the right zone and wraps each run in w:ins. A match yields a plain copy of the
 * right zone. The single-element ToXElement always throws, so output comes only from ToXElements.
 */
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.DiffElements;

internal sealed class DiffMath : DiffElement
{
	private DiffMath(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
		: base(children, leftParent, rightParent, changeType)
	{
	}

	public static DiffMath From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
	{
		return new DiffMath(null, leftParent, rightParent, changeType);
	}

	protected override XElement ToXElement(ComparisonState state)
	{
		// Always throws, because this element produces its output only through ToXElements.
		throw new NotSupportedException();
	}

	public override IEnumerable<XElement> ToXElements(ComparisonState state)
	{
		return ChangeType switch
		{
			ChangeType.Delete => DeleteMathContents(LeftParent.AssertNotNull(), state),
			ChangeType.Insert => InsertMathContents(RightParent.AssertNotNull(), state),
			ChangeType.Match => Match(RightParent.AssertNotNull()),
			_ => throw new InvalidCaseException(ChangeType),
		};
	}

	private static IEnumerable<XElement> DeleteMathContents(IReadOnlyXElement math, ComparisonState state)
	{
		// As an iterator method, this check and the copy run only when the returned sequence is
		// enumerated, not when ToXElements returns.
		Assert.That(math.Name == XNames.M.oMath, "expected an oMath element");
		// The copy takes the left part as its source and the revision part as its target, because
		// the output is written into the revision part.
		var newMath = DocxUtils.CloneElementAndUpdateRelationships(math, state.PartContext.LeftPart, state.PartContext.RevisionPart, true);
		// ToList takes a snapshot of the runs first, because replacing nodes while Descendants is
		// being enumerated lazily would disturb the walk.
		foreach (var run in newMath.Descendants(XNames.M.r).ToList())
		{
			var del = new XElement(XNames.W.del, state.ConfigHelper.GetRevisionAttributes());
			// ReplaceWith puts the revision element where the run was and detaches the run. Adding
			// the run back then nests it, so each run ends up as del containing r at its old
			// position.
			run.ReplaceWith(del);
			del.Add(run);
		}

		yield return newMath;
	}

	private static IEnumerable<XElement> InsertMathContents(IReadOnlyXElement math, ComparisonState state)
	{
		Assert.That(math.Name == XNames.M.oMath, "expected an oMath element");
		var newMath = DocxUtils.CloneElementAndUpdateRelationships(math, state.PartContext.RightPart, state.PartContext.RevisionPart, true);
		foreach (var run in newMath.Descendants(XNames.M.r).ToList())
		{
			var ins = new XElement(XNames.W.ins, state.ConfigHelper.GetRevisionAttributes());
			run.ReplaceWith(ins);
			ins.Add(run);
		}

		yield return newMath;
	}

	private static IEnumerable<XElement> Match(IReadOnlyXElement rightMath)
	{
		yield return rightMath.Clone();
	}
}
