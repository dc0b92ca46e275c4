/*
 * Turns a compared instrText element into output XML: a match or insertion copies the right-hand
 * element, while a deletion becomes a w:delInstrText with the whitespace-preserve attribute that
 * holds the left element's text.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.DiffElements;

internal class DiffInstrText : DiffElement
{
	private DiffInstrText(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
		: base(children, leftParent, rightParent, changeType)
	{
	}

	public static DiffInstrText From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
	{
		return new DiffInstrText(null, leftParent, rightParent, changeType);
	}

	protected override XElement ToXElement(ComparisonState state)
	{
		// Match and Insert need the right element and Delete needs the left one, so AssertNotNull
		// fails when that side is absent; any other change type throws.
		return ChangeType switch
		{
			ChangeType.Match or ChangeType.Insert => RightParent.AssertNotNull().Clone(),
			ChangeType.Delete => new XElement(XNames.W.delInstrText, XNames.XML.PreserveWhitespaceAttr(), LeftParent.AssertNotNull().Value),
			_ => throw new InvalidCaseException(ChangeType),
		};
	}
}
