/*
 * Collects non-empty alternative-text attributes from every content part and the comments part of
 * a Word document: description and title on drawing properties, alt and title on VML elements, and
 * the value of table caption and description elements. Scan adds one metadata entry per attribute.
 * Clean hands each attribute and its entry to the policy, then drops a table caption or
 * description element whose value attribute is gone. Each entry is labelled with the drawing or
 * shape name, or "Table", and with whether it is a title or a description.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

internal sealed class AlternativeText : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        foreach (var (_, entry) in GetAlternativeTexts(doc))
        {
            report.Add(entry);
        }
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        // The query runs lazily over the live XML tree, so it is materialized first because the
        // policy may change attributes while the loop runs.
        foreach (var (attribute, entry) in GetAlternativeTexts(doc).ToList())
        {
            // Read before the policy runs, because an attribute removed from its element no longer
            // has a parent.
            var txcbxTxt = attribute.Parent;
            policy.Apply(attribute, report, entry);

            // A caption or description element left without w:val carries nothing, so it is
            // removed as well.
            if (txcbxTxt is not null
                && IsTableCaption(txcbxTxt)
                && txcbxTxt.Attribute(XNames.W.val) is null)
            {
                txcbxTxt.Remove();
            }
        }
    }

    /// <summary>
    /// A missing comments part yields a null XRoot and is filtered out before its descendants are
    /// walked.
    /// </summary>
    private static IEnumerable<(XAttribute, MetadataEntry)> GetAlternativeTexts(
        DocxDocument doc) => 
        doc.ContentParts.Concat([(DocxPart)doc.MainDocxPart.CommentsPart])
            .Select(p => new { Part = p, root = p?.XRoot })
            .Where(a => a.root is not null)
            .SelectMany(a => a.root!.Descendants(),
                (a, element) => new { a.Part, element })
            .SelectMany(a => EnumerateAlternativeTexts(a.element),
                (a, attribute) => new { a.Part, a.element, attribute })
            .Where(a => !string.IsNullOrEmpty(a.attribute.Value))
            .Select(a => (a.attribute, ToAlternativeText(a.element, a.attribute)));

    private static IEnumerable<XAttribute> EnumerateAlternativeTexts(XElement element)
    {
        if (element.Name == XNames.WP.docPr ||
            element.Name.LocalName == "cNvPr")
        {
            return element.Attributes()
                .Where(a => a.Name == XNames.DMLUnprefixed.descr || a.Name == XNames.DMLUnprefixed.title);
        }
        
        if (element.Name.Namespace == XNames.VML._vml)
        {
            return element.Attributes().Where(a => a.Name == XNames.VMLUnprefixed.alt || a.Name == XNames.O.title);
        }

        if (IsTableCaption(element))
        {
            return element.Attributes().Where(a => a.Name == XNames.W.val);
        }

        return [];
    }

    private static bool IsTableCaption(XElement element)
    {
        return element.Name == XNames.W.tblCaption || element.Name == XNames.W.tblDescription;
    }

    private static MetadataEntry ToAlternativeText(
        XElement element,
        XAttribute attribute)
    {
        
        // For a docPr with name "Picture 1" and a descr, walking up from the element finds that
        // name first and gives "Picture 1:description". With no name or id anywhere above, the
        // label starts with an empty source.
        var source = IsTableCaption(element)
            ? "Table"
            : element
                .AncestorsAndSelf()
                .Select(
                    // Drawing object name
                    e => e.Attribute(XNames.DMLUnprefixed.name)?.Value
                        // Shape id
                         ?? e.Attribute(XNames.VMLUnprefixed.id)?.Value
                )
                .FirstOrDefault(n => n != null)
            ?? string.Empty;

        // A tblDescription value counts as a description and a tblCaption value as a title.
        var sourceType = attribute.Name == XNames.DMLUnprefixed.title ||
                         attribute.Name == XNames.O.title ||
                         element.Name == XNames.W.tblCaption
            ? "title"
            : "description";

        return new MetadataEntry.AlternativeText(
            $"{source}:{sourceType}",
            attribute.Value);
    }
}
