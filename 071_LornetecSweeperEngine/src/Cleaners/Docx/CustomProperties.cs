/*
 * Reports and cleans the custom properties part of a docx document, splitting its property
 * elements into two classes. Elements whose name attribute passes
 * CreateDocumentData.IsCreateProperty are creation markers; all others are ordinary properties.
 * Scan and Clean both get their groups from ByClass and handle ordinary properties one element at
 * a time. The whole marker group is reported as a single entry, and when cleaned it is removed as
 * one unit. Ordinary properties are mapped to report entries by ToEntry.
 */
using System.Diagnostics;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using static Lornetec.Sweeper.Engine.Utils.XmlCleaningExtensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// A cleaner for custom properties in the DocX document. Note that not all custom
/// properties are exposed via the Custom Document Properties interface in Word.
/// Some - such as those that are used to implement creation-time document watermarks -
/// are invisibly maintained. Plagiarism preservation requires modification of
/// these hidden properties.
/// </summary>
internal class CustomProperties : IStep
{
    /// <summary>
    /// Group keys for property elements; ByClass orders groups by this enum, so Unsorted (0) is
    /// handled before CreateMarker (1).
    /// </summary>
    private enum PropertyClass
    {
        Unsorted,
        CreateMarker,
    }

    /// <summary>
    /// Each ordinary property adds its own entry, but the marker group adds exactly one
    /// CreateDocumentData entry however many marker elements it holds.
    /// </summary>
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        if (doc.CustomProperties is not { } part)
        {
            return;
        }

        foreach (var group in ByClass(part))
        {
            switch (group.Key)
            {
                case PropertyClass.Unsorted:
                    foreach (var elt in group)
                    {
                        report.Add(ToEntry(elt));
                    }

                    break;
                case PropertyClass.CreateMarker:
                    report.Add(new MetadataEntry.CreateDocumentData());
                    break;
                default:
                    // Only reachable if a PropertyClass member is added without a matching case
                    // here.
                    throw new UnreachableException($"Unhandled custom property class {group.Key}");
            }
        }
    }

    /// <summary>
    /// Ordinary properties go to the policy one by one, with ToEntry as the element-to-entry
    /// mapping. The marker group is handed to CreateDocumentData.Clean together with a delegate
    /// that removes every element of that group from the tree.
    /// </summary>
    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        if (doc.CustomProperties is not { } part)
        {
            return;
        }

        foreach (var group in ByClass(part))
        {
            switch (group.Key)
            {
                case PropertyClass.Unsorted:
                    foreach (var elt in group)
                    {
                        policy.Apply(elt, report, ToEntry);
                    }

                    break;
                case PropertyClass.CreateMarker:
                    CreateDocumentData.Clean(policy, report, group.Remove);
                    break;
                default:
                    throw new UnreachableException($"Unhandled custom property class {group.Key}");
            }
        }
    }

    /// <summary>
    /// A missing name attribute passes null to IsCreateProperty, and that element ends up in
    /// whichever class that call chooses for null.
    /// </summary>
    private static IEnumerable<IGrouping<PropertyClass, XElement>> ByClass(DocxPart part)
    {
        // The root's children are copied into a list first, so elements removed from the tree
        // during Clean do not change the set being grouped.
        return part.XRoot.AssertNotNull()
            .Elements()
            .ToList()
            .GroupBy(a => CreateDocumentData.IsCreateProperty(a.Attribute(XNames.VMLUnprefixed.name)?.Value)
                ? PropertyClass.CreateMarker
                : PropertyClass.Unsorted)
            .OrderBy(group => group.Key);
    }

    /// <summary>
    /// Reads the name attribute, asserting it is present, and pairs it with the element's text
    /// value.
    /// </summary>
    private static MetadataEntry ToEntry(XElement elt)
    {
        var name = elt.Attribute(XNames.VMLUnprefixed.name).AssertNotNull().Value;
        return new MetadataEntry.CustomProperty(name, elt.Value);
    }
}
