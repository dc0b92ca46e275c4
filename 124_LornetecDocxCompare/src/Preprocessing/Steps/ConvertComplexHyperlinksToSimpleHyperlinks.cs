using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Hyperlinks;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;
namespace Lornetec.Docx.Compare.Preprocessing.Steps;
/// <summary>
/// The philosophy of Click-Through-Detection is to rely solely on the existence
/// of a "Simple Hyperlink" (a w:hyperlink element) to determine what content is
/// a candidate for CTD logic.
///
/// However, Hyperlinks can also be derived from "Complex Hyperlinks" which are
/// generated and managed by Word and stored in Complex Fields.
///
/// a) A <para>Simple Hyperlink</para> is represented by the w:hyperlink element.
/// b) A <para>Complex Hyperlink</para> is represented by a complex field whose
/// instruction is a HYPERLINK instruction.
///
/// Occurring in:
/// all content parts of the document.
///
/// High Level Logic:
/// 1- Find all complex fields
///     a- Skip fields containing nested fields
///     b- Skip fields spanning more than one paragraph
///
/// 2- Extract the target from the instruction text.
///     a- For an external target, add a hyperlink relationship to the part
///        and refer to it.
///     b- For an anchor target, refer to the anchor.
///
/// 3- Replace the field with a w:hyperlink element holding the content of the
///    field's paragraph, without its paragraph properties.
/// </summary>
internal class ConvertComplexHyperlinksToSimpleHyperlinks : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        foreach (var part in document.ContentParts)
        {
            // The fields are copied to an array because each converted field is removed from the
            // tree inside the loop.
            foreach (var field in part.XRoot.Descendants(DR.complexField).ToArray())
            {
                // A null result means the field is kept unchanged as a complex field.
                var hyperlinkElement = ConvertToFieldToHyperlink(field, part);

                if (hyperlinkElement is not null)
                {
                    // The new hyperlink is inserted next to the field before the field is removed,
                    // so it takes the field's place.
                    field.AddAfterSelf(hyperlinkElement);
                    field.Remove();
                }
            }
        }
    }

    public void Postprocess(DocxDocument document)
    {
    }

    private static XElement? ConvertToFieldToHyperlink(
        XElement field,
        DocxPart part)
    {
        Assert.That(field.Name == DR.complexField, "field.Name == DR.complexField");

        // If the field contains nested fields don't convert as this would cause us to lose data
        if (field.Descendants(DR.complexField).Any())
        {
            return null;
        }

        // A field spanning several paragraphs cannot become a single hyperlink inside one
        // paragraph, so it is left as is.
        if (field.ParagraphSpan() != 1)
        {
            return null;
        }

        var instructionsText = field.GetInstructionText();
        // The field content is expected to hold a paragraph; its children except pPr become the
        // hyperlink's content, since a hyperlink cannot carry paragraph properties.
        var contentMatch = field.Element(DR.complexFieldContent)
            .AssertNotNull().Element(W.p)
            .AssertNotNull()
            .Elements()
            .Where(e => e.Name != W.pPr);

        // The external target is tried before the anchor target, so an instruction that parses as
        // external never becomes an anchor link.
        if (HyperlinkUtils.TryParseHyperlinkTargetFromInstruction(
                instructionsText,
                out var target))
        {
            // We have an external target and must add a relationship for it to our
            // part, so that links can be properly resolved later on
            var externalRelationshipId = part.AddHyperlinkRelationship(target);

            return new XElement(
                W.hyperlink,
                new XAttribute(R.id, externalRelationshipId),
                new XAttribute(W.history, "1"),
                contentMatch.ToArray());
        }

        if (HyperlinkUtils.TryParseAnchorTargetFromInstruction(
                instructionsText,
                out var anchorName))
        {
            return new XElement(
                W.hyperlink,
                new XAttribute(W.anchor, anchorName),
                contentMatch.ToArray());
        }

        // Instructions matching neither form, such as other field types, leave the field in place.
        return null;
    }
}
