/*
 * Reports and cleans the document's core properties, with one metadata entry for each child
 * element of the core properties root that has a non-empty value. Scan only reports. Clean hands
 * each element to the policy, using ToCoreProperty to describe it. Both methods skip a document
 * that has no core properties.
 */
using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

internal class CoreProperties(IDateFormatter dateFormatter) : IStep
{
    private readonly IDateFormatter dateFormatter = dateFormatter;

    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var coreProperties = doc.CoreProperties;
        if (coreProperties is null)
        {
            return;
        }

        var properties = coreProperties.XRoot.AssertNotNull().Elements();
        // Elements with an empty value are skipped, so an empty title is neither reported nor
        // given to the policy.
        foreach (var node in properties.Where(e => !e.Value.IsNullOrEmpty()))
        {
            report.Add(ToCoreProperty(node.Name, node.Value));
        }
    }

    public void Clean(
        IPolicy policy,
        DocxDocument doc,
        FileCleaningBuilder report)
    {
        var coreProperties = doc.CoreProperties;
        if (coreProperties is null)
        {
            return;
        }

        var properties = coreProperties.XRoot.AssertNotNull().Elements();
        // ToList snapshots the elements, so the loop is not disturbed if Apply removes nodes from
        // the tree.
        foreach (var node in properties.Where(e => !e.Value.IsNullOrEmpty()).ToList())
        {
            policy.Apply(node, report, e => ToCoreProperty(e.Name, e.Value));
        }
    }

    /// <summary>
    /// Matches on the local name only, so the namespace does not matter: any element named creator
    /// becomes Author. Date values go through dateFormatter. Unknown names become Unclassified,
    /// holding the raw local name and value.
    /// </summary>
    public MetadataEntry ToCoreProperty(XName name, string Value)
        => name.LocalName switch
        {
            "creator" => new MetadataEntry.Author(Value),
            "description" => new MetadataEntry.Description(Value),
            "identifier" => new MetadataEntry.Identifier(Value),
            "language" => new MetadataEntry.Language(Value),
            "subject" => new MetadataEntry.Subject(Value),
            "title" => new MetadataEntry.Title(Value),

            "created" => new MetadataEntry.CreatedDate(
                dateFormatter.FormatDate(Value)),
            "modified" => new MetadataEntry.ModifiedDate(
                dateFormatter.FormatDate(Value)),

            "lastPrinted" => new MetadataEntry.PrintedDate(
                dateFormatter.FormatDate(Value)),
            "category" => new MetadataEntry.Category(Value),
            "contentStatus" => new MetadataEntry.ContentStatus(Value),
            "keywords" => new MetadataEntry.Keywords(Value),
            "lastModifiedBy" => new MetadataEntry.LastSavedBy(Value),
            "revision" => new MetadataEntry.RevisionNumber(Value),
            "version" => new MetadataEntry.DocumentVersion(Value),

            _ => new MetadataEntry.Unclassified(name.LocalName, Value),
        };
}
