/*
 * Reads the core properties XML part and turns each child element with a non-empty value into a
 * typed metadata entry. Scan only reports these entries. Clean hands each such element to the
 * policy, then writes the XML back to the part. Elements with empty values are skipped on both
 * paths, so they are never reported or changed.
 */
using System.Linq;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

internal sealed class CoreProperties(IDateFormatter dateFormatter) : IStep
{
    private readonly IDateFormatter _dateFormatter = dateFormatter;

    public void Scan(DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc, FileScanBuilder report)
    {
        var xml = XmlHelpers.Load(doc.CoreFilePropertiesPart);
        if (xml?.Root is null) return;

        foreach (var elt in xml.Root.Elements().Where(e => !e.Value.IsNullOrEmpty()))
        {
            report.Add(ToEntry(elt.Name, elt.Value));
        }
    }

    public void Clean(IPolicy policy, DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
    {
        var part = doc.CoreFilePropertiesPart;
        var xml = XmlHelpers.Load(part);
        // Cleaning needs both the part to save into and a parsed root; if either is missing, the
        // document is left as it is.
        if (xml?.Root is null || part is null) return;

        // The list is taken as a snapshot because policy.Apply may remove or replace elements in
        // the tree being iterated.
        var elements = xml.Root.Elements()
            .Where(e => !e.Value.IsNullOrEmpty())
            .ToList();
        foreach (var elt in elements)
        {
            // The converter is passed as a lambda so the policy builds the entry from the element
            // it actually processes.
            policy.Apply(elt, report, e => ToEntry(e.Name, e.Value));
        }
        // The whole XML is saved back once all elements are processed, even if the policy kept
        // every one.
        XmlHelpers.Save(part, xml);
    }

    private MetadataEntry ToEntry(XName name, string value)
    {
        // Matching uses LocalName only, so the namespace prefix does not matter; dcterms:created,
        // for example, goes through the date formatter. Unknown names become Unclassified entries
        // that keep the local name.
        return name.LocalName switch
        {
            "creator" => new MetadataEntry.Author(value),
            "description" => new MetadataEntry.Description(value),
            "identifier" => new MetadataEntry.Identifier(value),
            "language" => new MetadataEntry.Language(value),
            "subject" => new MetadataEntry.Subject(value),
            "title" => new MetadataEntry.Title(value),
            "created" => new MetadataEntry.CreatedDate(_dateFormatter.FormatDate(value)),
            "modified" => new MetadataEntry.ModifiedDate(_dateFormatter.FormatDate(value)),
            "lastPrinted" => new MetadataEntry.PrintedDate(_dateFormatter.FormatDate(value)),
            "category" => new MetadataEntry.Category(value),
            "contentStatus" => new MetadataEntry.ContentStatus(value),
            "keywords" => new MetadataEntry.Keywords(value),
            "lastModifiedBy" => new MetadataEntry.LastSavedBy(value),
            "revision" => new MetadataEntry.RevisionNumber(value),
            "version" => new MetadataEntry.DocumentVersion(value),
            _ => new MetadataEntry.Unclassified(name.LocalName, value)
        };
    }

}
