/*
 * Loads the extended properties part as XML, treats each non-empty child element of its root as
 * one metadata entry, and in Clean lets the policy act on each before saving the XML back.
 * ToMetadataEntry maps known element names to specific entry types and any other name to a generic
 * extended-property entry that keeps the name. Scan and Clean use the same filter and mapping, so
 * both see the same entries.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using JetBrains.Annotations;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// Strips extended document properties (which might contain Microsoft Office information on any attached
/// DMS metadata, administration templates, etc).
/// </summary>
[UsedImplicitly]
internal sealed class ExtendedProperties : IStep
{
    public void Scan(DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc, FileScanBuilder report)
    {
        var xml = doc.ExtendedFilePropertiesPart.Load();
        // Without a loaded document or root element there is nothing to report.
        if (xml?.Root is null) return;
        foreach (var element in xml.Root.Elements().Where(e => !e.Value.IsNullOrEmpty()))
        {
            report.Add(ToMetadataEntry(element.Name, element.Value));
        }
    }

    public void Clean(IPolicy policy, DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
    {
        var part = doc.ExtendedFilePropertiesPart;
        var xml = part.Load();
        if (xml?.Root is null || part is null) return;
        // The list keeps the loop stable if an element is removed or changed while it runs.
        foreach (var element in xml.Root.Elements().Where(e => !e.Value.IsNullOrEmpty()).ToList())
        {
            policy.Apply(element, report, e => ToMetadataEntry(e.Name, e.Value));
        }

        // Changes exist only in the loaded XML until this Save writes them back to the part.
        part.Save(xml);
    }

    /// <summary>
    /// Only the local name is matched, so namespaces play no part; for example Application becomes
    /// a Producer entry and TotalTime a TotalEditingTime entry.
    /// </summary>
    private static MetadataEntry ToMetadataEntry(XName name, string value) => name.LocalName switch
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
        _ => new MetadataEntry.ExtendedProperty(name.LocalName, value)
    };
}
