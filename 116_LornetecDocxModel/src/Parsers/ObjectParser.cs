/*
 * Turns a W.object element into one WObject that records two things: whether it holds VML image
 * data, and which package relationships its descendants point to. Parse classifies the element
 * first, then resolves its relationship ids against the given part.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Docx.Model.Content;
using Lornetec.Xml;
using Lornetec.Docx.Model.Packaging;

namespace Lornetec.Docx.Model.Parsers;

/// <summary>
/// Parser for W.object. Handles embedded objects and may include images.
/// </summary>
internal class ObjectParser : IParser
{
	public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
	{
		Assert.That(element.Name == XNames.W.@object, "element.Name == W.@object");
		WObjectType objectType = GetObjectType(element);
		Dictionary<string, ModelRelationship> parts = GetRelatedParts(element, part);
		yield return new WObject(obj: element, type: objectType, relatedParts: parts);
	}

	private static WObjectType GetObjectType(IReadOnlyXElement element)
	{
		// Check for imagedata (image)
		IReadOnlyXElement? imageData = element.Descendants(XNames.VML.imagedata).FirstOrDefault();
		if (imageData == null)
			return WObjectType.Other;
		return WObjectType.Image;
	}

	private static Dictionary<string, ModelRelationship> GetRelatedParts(IReadOnlyXElement element, IModelPartContext part)
	{
		// Collects every r:id attribute value from any descendant element.
		IEnumerable<string> refIds = element
			.Descendants()
			.SelectMany(d => d.Attributes(XNames.R.id))
			.Select(attr => attr.Value);
		// Drops ids the part cannot resolve, and relationships whose target part is null.
		var related = refIds
			.Select(id => new { Id = id, Relationship = part.TryGetRelationship(id, out var rel) ? rel : null })
			.Where(kv => kv.Relationship?.TargetPart != null);
		// The Where above has already removed null relationships, so this assertion holds for each
		// remaining entry.
		return related.ToDictionaryIgnoringDoubles(kv => kv.Id, kv => kv.Relationship.AssertNotNull());
	}
}
