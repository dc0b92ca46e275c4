using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.SerializationTransforms;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

/// <summary>
///     Main entrypoint to parsing a part's content.
///     This is also responsible for calling the serialisation transforms, because they are part-specific for now.
/// </summary>
internal static class ContentPartParser
{
	/// <summary>
	///     xml transforms are applied when parsing or writing parts.
	/// </summary>
	private static readonly List<IXmlTransform> xmlTransforms =
		new()
		{
			// MoveLastSectPrIntoLastPara needed due to how OOXML stores styling metadata.
			new MoveLastSectPrIntoLastPara(),

			// Some attributes (rsid's) need to be consistent within the revision for Word to not ask for permission when opening.
			new AddConsecutiveRevisionIds(),
		};

	/// <summary>
	///     OOXML transforms are applied after document content is parsed, and before it is written.
	/// </summary>
	private static readonly List<IDocxContentTransform> docxContentTransforms =
		new()
		{
			new TransformComplexFields(),
		};

	/// <summary>
	///     Parse the part content into the model.
	/// </summary>
	public static DocxContentContainer? Parse(IModelPartContext part) {
		// A part with no XML document or no root element parses to null rather than to an empty
		// container.
		if (part.ToXDocument()?.Root is not { } root) {
			return null;
		}

		// The XML transforms run on a clone, so the part's own element tree is never altered by
		// preprocessing.
		var transformedDoc = TransformXml(root);
		// Single() throws unless the root parses to exactly one item, and the cast requires that
		// item to be a DocxContentContainer.
		var bodyContent = (DocxContentContainer)new DocxContentParser().Parse(transformedDoc, part).Single();
		// Content transforms mutate bodyContent in place after parsing, so callers only ever see
		// the transformed model.
		TransformDocxContent(bodyContent);
		return bodyContent;
	}

	/// <summary>
	///     Create the elements for this part again, given the model's content.
	/// </summary>
	public static XElement? Serialize(DocxContentContainer root, IModelPartContext part) {
		// Reverse transforms mutate their input, so they work on a clone to keep the caller's
		// model in its parsed form.
		var toWrite = (DocxContentContainer)root.Clone();
		ReverseTransformDocxContent(toWrite);
		// The content transforms are undone before XML is produced, and the XML transforms after,
		// mirroring the order used in Parse.
		return ReverseTransformXml(toWrite.ToXElement(part).Single());
	}

	private static XElement TransformXml(IReadOnlyXElement element) {
		var result = element.Clone();
		foreach (var transform in xmlTransforms) {
			transform.Preprocess(result);
		}

		return result;
	}

	/// <summary>
	/// Postprocess runs in the same list order as Preprocess, not in reverse, so the transforms
	/// must not depend on each other's output.
	/// </summary>
	private static XElement ReverseTransformXml(IReadOnlyXElement element) {
		var result = element.Clone();
		foreach (var transform in xmlTransforms) {
			transform.Postprocess(result);
		}

		return result;
	}

	private static void TransformDocxContent(DocxContentContainer element) {
		foreach (var transform in docxContentTransforms) {
			transform.Preprocess(element);
		}
	}

	private static void ReverseTransformDocxContent(DocxContentContainer element) {
		foreach (var transform in docxContentTransforms) {
			transform.Postprocess(element);
		}
	}
}
