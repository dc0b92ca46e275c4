/*
 * Reports and cleans the core document properties held in the package's core properties part. Each
 * child element of the root with non-empty text is mapped by local name onto a metadata entry
 * type. Created, modified and lastPrinted values go through the date formatter, and unknown names
 * become Unclassified entries. Scan only reports. Clean hands each element to policy.Apply with
 * MakeEntry as the entry factory, then writes the XML back into the part.
 */
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class CoreProperties(IDateFormatter dateFormatter) : IStep
{
    private readonly IDateFormatter _dateFormatter = dateFormatter;

    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        var xml = XmlHelpers.Load(doc.CoreFilePropertiesPart);

        if (xml?.Root is null)
        {
            // The file doesn't have core properties.
            return;
        }

        // Elements with empty text, such as an empty title element, are not reported at all.
        foreach (var element in xml.Root.Elements().Where(e => !e.Value.IsNullOrEmpty()))
        {
            report.Add(MakeMetadataEntry(element.Name, element.Value));
        }

    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        var part = doc.CoreFilePropertiesPart;
        var xml = XmlHelpers.Load(part);

        // The part itself is also checked because Save at the end needs it.
        if (xml?.Root is null || part is null)
        {
            return;
        }

        // ToList takes a snapshot, so changes that policy.Apply makes to the tree do not alter
        // which elements are visited.
        foreach (var element in xml.Root.Elements().Where(e => !e.Value.IsNullOrEmpty()).ToList())
        {
            policy.Apply(element, report, MakeEntry);
        }

        // The XML is written back even when the policy changed nothing.
        XmlHelpers.Save(part, xml);
    }

    private MetadataEntry MakeMetadataEntry(XName name, string value)
    {
        // Only the local name is compared, so the prefix is ignored; for example, a "created"
        // element holding a timestamp becomes a CreatedDate carrying the formatter's output, not
        // the raw text.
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

    /// <summary>
    /// Adapts MakeMetadataEntry to the single-element shape that policy.Apply takes.
    /// </summary>
    private MetadataEntry MakeEntry(XElement element)
    {
        return MakeMetadataEntry(element.Name, element.Value);
    }
}
