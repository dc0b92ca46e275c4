/*
 * Reports and cleans the custom properties part. Every child element of its root becomes a
 * CustomProperty entry, with no empty-value filter, and Clean lets the policy act on each one
 * before saving the XML back.
 */
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

internal sealed class CustomProperties : IStep
{
    public void Scan(DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc, FileScanBuilder report)
    {
        var xml = XmlHelpers.Load(doc.CustomFilePropertiesPart);
        if (xml?.Root is null) return;

        foreach (var elt in xml.Root.Elements().ToList())
        {
            report.Add(ToEntry(elt));
        }
    }

    public void Clean(IPolicy policy, DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
    {
        var part = doc.CustomFilePropertiesPart;
        var xml = XmlHelpers.Load(part);
        if (xml?.Root is null || part is null) return;

        // This is a snapshot so the policy can remove elements without breaking the loop.
        foreach (var elt in xml.Root.Elements().ToList())
        {
            policy.Apply(elt, report, ToEntry);
        }
        XmlHelpers.Save(part, xml);
    }

    /// <summary>
    /// The name comes from the XNames.VMLUnprefixed.name attribute, or an empty string if that
    /// attribute is absent. The value is XElement.Value, the concatenated text of all descendants.
    /// </summary>
    private static MetadataEntry ToEntry(XElement elt) =>
        new MetadataEntry.CustomProperty(
            elt.Attribute(XNames.VMLUnprefixed.name)?.Value ?? string.Empty,
            elt.Value);
}
