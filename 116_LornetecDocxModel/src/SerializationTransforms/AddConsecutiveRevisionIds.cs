using Lornetec.Xml;
using System.Globalization;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.SerializationTransforms;

/// <summary>
/// Looks through all revision elements in the document and replaces all revision ids with a ascending numbers.
/// This is a nicity, so that revisions will have consistent ids.
///
/// This transform is destructive.
/// </summary>
internal class AddConsecutiveRevisionIds : IXmlTransform
{
	/// <summary>
	/// Every element with one of these names must carry a w:id, or Postprocess fails on it.
	/// </summary>
	private static readonly HashSet<XName> s_revisionNames =
	[
		XNames.W.del,
		XNames.W.ins,
		XNames.W.moveFrom,
		XNames.W.moveTo,
		XNames.W.cellDel,
		XNames.W.cellIns,
		XNames.W.pPrChange,
		XNames.W.rPrChange,
		XNames.W.sectPrChange,
		XNames.W.tblPrChange,
		XNames.W.trPrChange,
		XNames.W.tblPrExChange,
		XNames.W.tcPrChange,
		XNames.W.tblGridChange,
		XNames.W.customXmlDelRangeStart,
		XNames.W.customXmlDelRangeEnd,
		XNames.W.customXmlInsRangeStart,
		XNames.W.customXmlInsRangeEnd,
		XNames.W.customXmlMoveFromRangeStart,
		XNames.W.customXmlMoveFromRangeEnd,
		XNames.W.customXmlMoveToRangeStart,
		XNames.W.customXmlMoveToRangeEnd,
	];

	public void Preprocess(XElement root) { }

	public void Postprocess(XElement root)
	{
		// Maps each original id to its new number, so elements sharing an id, such as a range
		// start and its end, keep sharing one.
		var idReplacementDict = new Dictionary<string, int>();
		var idAttributes =
			root.Descendants()
				.Where(d => d.Name.IsAnyOf(s_revisionNames))
				.Select(r => r.Attribute(XNames.W.id).AssertNotNull());

		foreach (var idAttribute in idAttributes)
		{
			if (!idReplacementDict.TryGetValue(idAttribute.Value, out int replacement))
			{
				// Numbers follow first appearance in document order, starting at 1; ids "7", "3",
				// "7" become 1, 2, 1.
				idReplacementDict[idAttribute.Value] = replacement = idReplacementDict.Count + 1;
			}

			// Invariant culture keeps the digits plain whatever the current culture is.
			idAttribute.SetValue(replacement.ToString(CultureInfo.InvariantCulture));
		}
	}
}
