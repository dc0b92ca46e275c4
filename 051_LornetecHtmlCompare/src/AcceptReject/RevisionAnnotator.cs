/*
 * Round-trips revision state through HTML attributes. AnnotateChangeTypes writes each revisable
 * element's change type into "data-change-type", and for paragraphs writes their serialized
 * metadata into "data-paragraph-metadata". RestoreChangeTypesFromAnnotations reads those
 * attributes back onto the same elements. Non-paragraph elements with no change get no attribute
 * and come back as ChangeType.None. Every paragraph gets a metadata attribute and restoring
 * asserts that it is there, so restore expects a document that this class annotated first.
 */
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Enums;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.AcceptReject;

internal static class RevisionAnnotator
{
    public static void AnnotateChangeTypes(HtmlDocument document)
    {
        // ToList takes a snapshot of the descendants, so the loop works over a fixed list while
        // attributes are being written.
        foreach (var element in document.Body.Descendants<IRevisable>().ToList())
        {
            // Restoring sets a paragraph's list markers as well as its change type, so paragraphs
            // store full metadata instead of a single change-type attribute.
            if (element is HtmlParagraph paragraph)
            {
                AnnotateParagraphMetadata(paragraph);
            }
            else
            {
                AnnotateChangeType(element);
            }
        }
    }

    public static void RestoreChangeTypesFromAnnotations(HtmlDocument document)
    {
        foreach (var element in document.Body.Descendants<IRevisable>().ToList())
        {
            if (element is HtmlParagraph paragraph)
            {
                RestoreParagraphMetadata(paragraph);
            }
            else
            {
                var changeType = RestoreChangeType(element);
                element.SetChangeType(changeType);
            }
        }
    }

    private static void AnnotateChangeType(IRevisable annotatable)
    {
        if (annotatable.ChangeType == ChangeType.None)
        {
            // Don't bother annotating non-changes.
            return;
        }

        // Stores the enum name, for example "Insertion".
        annotatable.Attributes["data-change-type"] = annotatable.ChangeType.ToString();
    }

    private static ChangeType RestoreChangeType(IRevisable annotatable)
    {
        var annotationValue = annotatable.Attributes["data-change-type"];
        // A missing or empty attribute means the element was unchanged when it was annotated,
        // because None is never written.
        if (annotationValue.IsNullOrEmpty())
        {
            return ChangeType.None;
        }

        // An unparseable or undefined name also falls back to None instead of throwing.
        return EnumUtils.TryParseDefined<ChangeType>( annotationValue, out var changeType ) ? changeType : ChangeType.None;
    }

    private static void AnnotateParagraphMetadata(HtmlParagraph paragraph)
    {
        var metadata = HtmlParagraphMetadataManager.GetParagraphMetadata(paragraph);
        // Written for every paragraph, unchanged ones included, because RestoreParagraphMetadata
        // requires the attribute.
        paragraph.Attributes["data-paragraph-metadata"] = metadata.ToJson();
    }

    private static void RestoreParagraphMetadata(HtmlParagraph paragraph)
    {
        // A paragraph without this attribute fails the assertion here.
        var metadataJson = paragraph.Attributes["data-paragraph-metadata"].AssertNotNull();
        var metadata = metadataJson.FromJson<HtmlParagraphMetadata>();
        paragraph.SetChangeType(metadata.ParagraphChangeType);
        paragraph.ListMarker = metadata.ToListMarker();
        paragraph.PreviousListMarker = metadata.ToPreviousListMarker();
    }
}
