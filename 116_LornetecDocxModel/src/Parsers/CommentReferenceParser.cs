/*
 * Turns the three comment-marker elements (a reference, and the start and end of a commented
 * range) into model content, each parser yielding exactly one item keyed by the element's required
 * id. The range markers also carry the displacedByCustomXml attribute, which the reference parser
 * does not read.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

internal class CommentReferenceParser : IParser
{
	public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part) {
		// Parse is an iterator, so this check and the id read run only when the caller enumerates
		// the result, not when Parse is called.
		Assert.That(element.Name == XNames.W.commentReference);

		CommentId id = CommentId.From(element.Attribute(XNames.W.id).AssertNotNull().Value);

		yield return new CommentReference(
			id
		);
	}
}

internal class CommentRangeStartParser : IParser
{
	public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part) {
		Assert.That(element.Name == XNames.W.commentRangeStart);

		CommentId id = CommentId.From(element.Attribute(XNames.W.id).AssertNotNull().Value);
		// Unlike the id, this attribute is not asserted to be present.
		DisplacedByCustomXml? displacedByCustomXml = Conversions.ParseEnumOrNull<DisplacedByCustomXml>(element.Attribute(XNames.W.displacedByCustomXml));

		yield return new CommentRangeStart(
			id,
			displacedByCustomXml
		);
	}
}

internal class CommentRangeEndParser : IParser
{
	public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part) {
		Assert.That(element.Name == XNames.W.commentRangeEnd);

		CommentId id = CommentId.From(element.Attribute(XNames.W.id).AssertNotNull().Value);
		DisplacedByCustomXml? displacedByCustomXml = Conversions.ParseEnumOrNull<DisplacedByCustomXml>(element.Attribute(XNames.W.displacedByCustomXml));

		yield return new CommentRangeEnd(
			id,
			displacedByCustomXml
		);
	}
}
