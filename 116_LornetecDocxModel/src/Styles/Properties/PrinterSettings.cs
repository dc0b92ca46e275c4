using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:printerSettings</c> specifies the printer settings for this document.
/// </summary>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 17.6.11
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record PrinterSettings(RelationshipId Id) : RelationshipReplacementProperty(XNames.W.printerSettings, Id)
{
	/// <summary>
	/// Only the relationship id is stored. The printer settings part it refers to is resolved
	/// elsewhere through the relationship.
	/// </summary>
	public static PrinterSettings From(IReadOnlyXElement element)
		=> new(element.FromCtRel());
}
