/*
 * Reads the extended file properties part and treats each top-level element with non-empty text as
 * a metadata entry. Scan only reports these entries. Clean passes each one to the policy and then
 * saves the XML back. MakeEntry maps known element names to typed entries and any other name to a
 * generic property.
 */
using System.Linq;

using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class ExtendedProperties : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        var part = doc.ExtendedFilePropertiesPart;
        var xml = part.Load();
        // A load that yields no document or no root element produces no entries.
        if (xml?.Root is null)
        {
            return;
        }

        // Only direct children of the root are read, and Value joins all descendant text, so an
        // empty <Manager/> is skipped while a nested element is reported with its joined text.
        foreach (var app in xml.Root.Elements().Where(e => !e.Value.IsNullOrEmpty()))
        {
            report.Add(MakeEntry(app.Name, app.Value));
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        var part = doc.ExtendedFilePropertiesPart;
        var xml = part.Load();
        if (xml?.Root is null || part is null)
        {
            return;
        }

        // The list is built first so that changes the policy makes to the tree cannot disturb the
        // live Elements() enumeration.
        var removings =
            xml.Root.Elements()
              .Where(e => !e.Value.IsNullOrEmpty())
              .ToList();
        foreach (var app in removings)
        {
            policy.Apply(app, report, e => MakeEntry(e.Name, e.Value));
        }
        // The XML is written back even when the policy changed nothing.
        part.Save(xml);
    }

    private static MetadataEntry MakeEntry(XName name, string value)
    {
        // Only the local name is matched, so the namespace is ignored. "TotalTime" maps to
        // TotalEditingTime and "Application" maps to Producer, and any other name becomes an
        // ExtendedProperty that keeps that name.
        return name.LocalName switch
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
}
