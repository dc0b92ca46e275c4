/*
 * Reports and cleans custom document properties by splitting the children of the custom-properties
 * root into two classes. The class is decided by CreateDocumentData.IsCreateProperty on each
 * element's XNames.VMLUnprefixed.name attribute. Generic properties are handled element by element
 * as CustomProperty entries built from that attribute and the element text. Create-date properties
 * are treated as one unit in both Scan and Clean. Nothing happens when the document has no
 * custom-properties part.
 */
using System.Diagnostics;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Detects and cleans up arbitrary custom document properties in a DOCX file.
/// Properties that hold creation-date data are reported and cleaned as a single group.
/// </summary>
internal class CustomProperties : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var customProps = doc.CustomProperties;
        if (customProps is null) return;

        // OrderBy on the enum key yields the Generic group before the CreateDate group, and a
        // class with no members produces no group at all.
        foreach (var prop in ByClass(customProps))
        {
            switch (prop.Key)
            {
                case PropertyClass.Generic:
                    foreach (var elt in prop) report.Add(ToEntry(elt));
                    break;
                case PropertyClass.CreateDate:
                    // One entry covers the whole group, so three create-date properties still
                    // report only once.
                    report.Add(new MetadataEntry.CreateDocumentData());
                    break;
                default:
                    throw new UnreachableException($"Unhandled custom property class {prop.Key}");
            }
        }
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var customProps = doc.CustomProperties;
        if (customProps is null) return;

        foreach (var prop in ByClass(customProps))
        {
            switch (prop.Key)
            {
                case PropertyClass.Generic:
                    foreach (var elt in prop) policy.Apply(elt, report, ToEntry);
                    break;
                case PropertyClass.CreateDate:
                    // prop.Remove is the LINQ to XML removal over the group, so it deletes all the
                    // group's elements together if CreateDocumentData.Clean calls it.
                    CreateDocumentData.Clean(policy, report, prop.Remove);
                    break;
                default:
                    throw new UnreachableException($"Unhandled custom property class {prop.Key}");
            }
        }
    }

    private enum PropertyClass
    {
        Generic,
        CreateDate,
    }

    private static IEnumerable<IGrouping<PropertyClass, XElement>> ByClass(DocxPart part) =>
        part.XRoot.AssertNotNull().Elements()
            .ToList()
            .GroupBy(PropertyClass (a) =>
                CreateDocumentData.IsCreateProperty(
                        a.Attribute(XNames.VMLUnprefixed.name)?.Value
                    )
                        ? PropertyClass.CreateDate
                        : PropertyClass.Generic
            )
            .OrderBy(group => group.Key);

    private static MetadataEntry ToEntry(XElement elt) =>
        new MetadataEntry.CustomProperty(
            elt.Attribute(XNames.VMLUnprefixed.name).AssertNotNull().Value,
            elt.Value
        );
}
