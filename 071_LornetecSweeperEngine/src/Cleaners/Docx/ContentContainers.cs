/*
 * Finds smart tags, custom XML elements and structured document tags in each content part, then
 * reports them or unwraps them, and then handles the package's custom XML parts as groups. Scan
 * and Clean walk the same candidates from GetContentContainers and look up a handler by element
 * name in m_Handlers. The handler turns an element into a report entry and, when the policy says
 * Remove, replaces the element with its content. Custom XML parts are sorted into classes by their
 * root element, and each class gets one report entry or one policy decision, however many parts it
 * holds.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System.Diagnostics;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

internal class ContentContainers : IStep
{
    /// <summary>
    /// Only these keys are treated as containers; a handler added here is picked up by both Scan
    /// and Clean.
    /// </summary>
    private readonly static Dictionary<XName, IElementHandler> m_Handlers = new()
    {
        [XNames.W.smartTag] = new SmartTagHandler(),
        [XNames.W.customXml] = new CustomXmlHandler(),
        [XNames.W.sdt] = new SdtHandler(),
    };

    /// <summary>
    /// True for elements whose name is not in MarkupClass.StyleElements.
    /// </summary>
    private static bool IsStyleElement (IReadOnlyXElement element)
        => !element.Name.IsAnyOf(MarkupClass.StyleElements);

    private static bool IsHandledElementType (XElement element)
        => m_Handlers.ContainsKey(element.Name);

    /// <summary>
    /// Keeps only descendants whose name is a key of m_Handlers, so the indexer lookups in
    /// ScanRootForContentContainers and CleanContentContainers always find a handler.
    /// </summary>
    private static IEnumerable<XElement> GetContentContainers (XElement root)
        => root
            .PostOrderDescendants(null, e => IsStyleElement(e))
            .Where(IsHandledElementType);

    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var contentRoots = doc.ContentParts.Select(p => p.XRoot).WhereNotNull();
        foreach (var root in contentRoots)
        {
            ScanRootForContentContainers(root, report);
        }

        // GroupBy yields each class in at most one group, so a package with three user-defined
        // parts still adds a single CustomXml entry.
        var customXmlParts = GetCustomXmlPartsGroupedByClass(doc);
        foreach (var group in customXmlParts)
        {
            switch (group.Key)
            {
                case CustomXmlPartClass.UserDefined:
                    report.Add(new MetadataEntry.CustomXml());
                    break;
                case CustomXmlPartClass.CreateProperties:
                    report.Add(new MetadataEntry.CreateDocumentData());
                    break;
                // Parts whose XRoot is null land here and are neither reported nor cleaned.
                case CustomXmlPartClass.Invalid:
                    // Do nothing.
                    break;
                default:
                    throw new UnreachableException(
                        $"Unhandled custom XML part class {group.Key}");
            }
        }
    }

    private static void ScanRootForContentContainers(
        XElement root,
        FileScanBuilder report)
    {
        var elements = GetContentContainers(root);
        foreach (var contentContainer in elements)
        {
            var handler = m_Handlers[contentContainer.Name];
            report.Add(handler.ToEntry(contentContainer));
        }
    }

    public void Clean(
        IPolicy policy,
        DocxDocument doc,
        FileCleaningBuilder report)
    {
        var contentRoots = doc.ContentParts.Select(p => p.XRoot).WhereNotNull();
        foreach (var root in contentRoots)
        {
            CleanContentContainers(policy, root, report);
        }

        var customXmlParts = GetCustomXmlPartsGroupedByClass(doc);
        foreach (var group in customXmlParts)
        {
            switch (group.Key)
            {
                case CustomXmlPartClass.UserDefined:
                    {
                        CleanUserDefinedCustomXmlParts(
                            policy,
                            doc,
                            [.. group],
                            report);
                        break;
                    }
                case CustomXmlPartClass.CreateProperties:
                    {
                        // Deletion is passed as a callback, so CreateDocumentData.Clean decides
                        // from the policy whether these parts are deleted at all.
                        CreateDocumentData.Clean(
                            policy,
                            report,
                            remove: () => doc.MainDocxPart.DeleteParts([.. group]));
                        break;
                    }
                case CustomXmlPartClass.Invalid:
                    {
                        // Do nothing.
                        break;
                    }
                default:
                    {
                        throw new UnreachableException(
                            $"Unhandled custom XML part class {group.Key}");
                    }
            }
        }
    }

    private static void CleanContentContainers(
        IPolicy policy,
        XElement root,
        FileCleaningBuilder report)
    {
        var elements = GetContentContainers(root);

        // Buffering the enumeration is necessary so that we are allowed to modify
        // the elements as we process them.
        foreach (var contentContainer in elements.BufferOne())
        {
            var handler = m_Handlers[contentContainer.Name];
            var entry = handler.ToEntry(contentContainer);
            var action = policy.GetAction(report.Path, entry);
            switch (action)
            {
                case CleaningAction.Remove:
                    handler.Remove(contentContainer);
                    break;
                case CleaningAction.Preserve:
                    break;
                // Only Remove and Preserve are accepted here; any other action stops cleaning with
                // an exception.
                default:
                    throw new InvalidOperationException(
                        "Unexpected action for " + contentContainer.Name.LocalName +
                        " element: " + action.GetType().Name);
            }
            // The entry is recorded only after the action has been carried out, so an exception
            // above leaves it out of the report.
            report.Add(entry, action);
        }
    }

    /// <summary>
    /// Ordering by the enum value visits the groups as Invalid, UserDefined, then CreateProperties,
    /// whatever order the parts come in. ToList takes the parts before Clean deletes any of them.
    /// </summary>
    private static IEnumerable<IGrouping<CustomXmlPartClass, DocxPart>>
        GetCustomXmlPartsGroupedByClass(DocxDocument doc)
        => doc.MainDocxPart.CustomXmlParts
            .ToList()
            .GroupBy(a => GetCustomXmlPartClass(a.XRoot))
            .OrderBy(group => group.Key);

    /// <summary>
    /// A null root maps to Invalid. A root that CreateDocumentData.IsCreatePart accepts maps to
    /// CreateProperties. Any other loaded root is UserDefined.
    /// </summary>
    private static CustomXmlPartClass GetCustomXmlPartClass(
        XElement? root) => root switch
        {
            not null when CreateDocumentData.IsCreatePart(root) =>
                CustomXmlPartClass.CreateProperties,
            not null => CustomXmlPartClass.UserDefined,
            _ => CustomXmlPartClass.Invalid,
        };

    /// <summary>
    /// One policy decision covers every user-defined part: either all of them are deleted or none
    /// are, and one CustomXml entry is reported.
    /// </summary>
    private static void CleanUserDefinedCustomXmlParts(
        IPolicy policy,
        DocxDocument doc,
        IReadOnlyList<DocxPart> customXmlParts,
        FileCleaningBuilder report)
    {
        var entry = new MetadataEntry.CustomXml();
        var action = policy.GetAction(report.Path, entry);
        switch (action)
        {
            case CleaningAction.Remove:
                doc.MainDocxPart.DeleteParts(customXmlParts);
                break;

            case CleaningAction.Preserve:
                break;

            default:
                throw new InvalidOperationException(
                    "Unexpected action for custom XML element: " + action.GetType().Name);
        }
        report.Add(entry, action);
    }

    private enum CustomXmlPartClass
    {
        Invalid = 0,
        UserDefined = 1,
        CreateProperties = 2,
    }

    /// <summary>
    /// ToEntry builds the report entry without changing the element; Remove unwraps the element in
    /// place.
    /// </summary>
    private interface IElementHandler
    {
        MetadataEntry ToEntry(XElement element);

        void Remove(XElement element);
    }

    private sealed class SmartTagHandler : IElementHandler
    {
        public MetadataEntry ToEntry(XElement element)
            => new MetadataEntry.SmartTag();

        /// <summary>
        /// Unwraps the tag: its element children, except w:smartTagPr, take its place in the
        /// parent. Only elements are moved, so text nodes sitting directly inside the tag go with
        /// it.
        /// </summary>
        public void Remove(XElement element)
        {
            var children = element.Elements()
                .Where(e => e.Name != XNames.W.smartTagPr)
                .ToArray();
            // Detaching first makes ReplaceWith insert these same objects, because LINQ to XML
            // adds copies of elements that still have a parent.
            children.Remove();
            element.ReplaceWith(children);
        }
    }

    private sealed class CustomXmlHandler : IElementHandler
    {
        public MetadataEntry ToEntry(XElement element)
            => new MetadataEntry.CustomXml();

        public void Remove(XElement element)
        {
            var children = element.Elements()
                .Where(e => e.Name != XNames.W.customXmlPr)
                .ToArray();
            children.Remove();
            element.ReplaceWith(children);
        }
    }

    private sealed class SdtHandler : IElementHandler
    {
        public MetadataEntry ToEntry(XElement element)
            => new MetadataEntry.StructuredDocumentTag();

        /// <summary>
        /// Keeps only the children of w:sdtContent, so properties such as w:sdtPr are removed with
        /// the wrapper. With no w:sdtContent child the array is empty and the whole sdt is deleted.
        /// </summary>
        public void Remove(XElement element)
        {
            var children = element.Element(XNames.W.sdtContent)?.Elements().ToArray()
                ?? Array.Empty<XElement>();
            children.Remove();
            element.ReplaceWith(children);
        }
    }
}
