/*
 * Reports and cleans the extended-properties part by turning each direct child of its root that
 * has non-empty text into a metadata entry. ToEntry picks the entry type from the element's local
 * name alone, so the namespace does not affect the mapping. Names it does not know become a
 * generic ExtendedProperty carrying the local name. Clean passes each element with that mapping to
 * the policy's Apply. A document without this part is left unchanged.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Detects and cleans up extended metadata properties like Company, Manager, Pages etc.
/// </summary>
/// <remarks>
/// Each property is optional in the document; elements with an empty value are skipped.
/// </remarks>
internal class ExtendedProperties : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var extendedProps = doc.ExtendedProperties;
        if (extendedProps is null) return;

        var root = extendedProps.XRoot.AssertNotNull();
        // Elements whose text is empty, including those with no content, are skipped, so Scan and
        // Clean consider the same elements.
        foreach (var item in root.Elements().Where(e => !e.Value.IsNullOrEmpty()))
        {
            report.Add(ToEntry(item.Name, item.Value));
        }
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var extendedProps = doc.ExtendedProperties;
        if (extendedProps is null) return;

        var root = extendedProps.XRoot.AssertNotNull();
        // The matching elements are copied into a list first, so a change to the root's children
        // during Apply does not disturb the walk.
        foreach (var item in root.Elements().Where(e => !e.Value.IsNullOrEmpty()).ToList())
        {
            policy.Apply(item, report, a => ToEntry(a.Name, a.Value));
        }
    }

    private static MetadataEntry ToEntry(XName name, string value) =>
        name.LocalName switch
        {
            "Company" => new MetadataEntry.Company(value),
            "Manager" => new MetadataEntry.Manager(value),
            "TotalTime" => new MetadataEntry.TotalEditingTime(value),
            "DocSecurity" => new MetadataEntry.Security(value),
            "SharedDoc" => new MetadataEntry.SharedDocument(value),
            "Application" => new MetadataEntry.Producer(value),
            "Pages" => new MetadataEntry.Pages(value),
            "Words" => new MetadataEntry.Words(value),
            "Characters" => new MetadataEntry.Characters(value),
            "CharactersWithSpaces" => new MetadataEntry.CharactersWithSpaces(value),
            "Lines" => new MetadataEntry.Lines(value),
            "Paragraphs" => new MetadataEntry.Paragraphs(value),
            _ => new MetadataEntry.ExtendedProperty(name.LocalName, value),
        };
}
