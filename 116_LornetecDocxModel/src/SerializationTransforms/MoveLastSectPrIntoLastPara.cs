using Lornetec.Xml;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.SerializationTransforms;

/// <summary>
/// The last <see cref="sectPr"/> in a document must live in the body, directly after the last paragraph.
/// <see cref="DocxSectionConverter"/> serializes all the <see cref="sectPr"/> like other <see cref="Paragraph"/> properties.
/// To get the correct structure, we transform the document for serialization:
/// * Create a blank <see cref="p"/>r that contains the last <see cref="sectPr"/>.
/// * Post-process to move this <see cref="sectPr"/> back.
///
/// This transform is destructive.
/// </summary>
internal class MoveLastSectPrIntoLastPara : IXmlTransform
{
	public void Preprocess(XElement root)
	{
		if (root.Name != XNames.W.document)
		{
			return;
		}

		var bodyElement = root.Element(XNames.W.body);

		// A body may hold at most one direct sectPr child, so more than one is rejected.
		var sectPrElements = bodyElement.Elements(XNames.W.sectPr).ToList();
		if (sectPrElements.Count > 1)
		{
			throw new InvalidOperationException("Invalid document");
		}

		var lastSectPr = sectPrElements.LastOrDefault();
		if (lastSectPr == null)
		{
			return;
		}

		// The sectPr is detached first so it is moved into the new paragraph rather than left in
		// the body as well.
		lastSectPr.Remove();

		var newPPr = new XElement(XNames.W.pPr, lastSectPr);
		var newPara = new XElement(XNames.W.p, newPPr);
		// The wrapper paragraph goes last, so the final section settings follow all content.
		bodyElement.Add(newPara);
	}

	public void Postprocess(XElement root)
	{
		if (root.Name != XNames.W.document)
		{
			return;
		}

		var bodyElement = root.Element(XNames.W.body);

		// Only a paragraph whose pPr holds a sectPr is taken, so ordinary trailing paragraphs
		// stay.
		var lastPara = bodyElement.Elements(XNames.W.p).LastOrDefault(p => p.Elements(XNames.W.pPr).Elements(XNames.W.sectPr).Any());
		if (lastPara == null)
		{
			return;
		}

		// In well formed documents, the paragraph has a single child: the pPr that contains the sectPr.
		Assert.That(lastPara.Elements().All(e => e.Name == XNames.W.pPr), "Expected no children in paragraph");
		var lastSectPr = lastPara.Element(XNames.W.pPr).AssertNotNull().Element(XNames.W.sectPr).AssertNotNull();

		// The sectPr is appended after all body content, where the final section settings belong,
		// and its paragraph is then dropped.
		bodyElement.Add(lastSectPr);
		lastPara.Remove();
	}
}
