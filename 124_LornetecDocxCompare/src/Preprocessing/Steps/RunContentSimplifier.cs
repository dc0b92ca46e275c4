using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Simplifies run content by unwrapping or removing the structures
/// that wrap it.
/// </summary>
internal static class RunContentSimplifier
{
    public static void SimplifyRunContent(DocxPart part)
    {
        if (part.XRoot is null)
        {
            return;
        }

        // The order matters: wrappers are unwrapped before the compound run content, so that step
        // sees the runs directly.
        UnwrapStructuredDocumentTags(part);
        UnwrapTrackingElements(part);
        UnwrapAlternateContent(part);
        RemoveBookmarks(part);
        RemoveCustomXml(part);
        UnwrapElementsWithRunContent(part);
    }

    /// <summary>
    /// Replaces all structured document tags (with all their
    /// properties) by just the content of their content -- if there is any.
    /// </summary>
    static void UnwrapStructuredDocumentTags(DocxPart part)
    {
        List<XElement> sdts = part.XRoot!.Descendants(XNames.W.sdt).ToList();
        // Reversed so inner tags are handled before the tags that hold them; the outer tag then
        // moves content that is already flat.
        sdts.Reverse();

        foreach (XElement sdt in sdts)
        {
            XElement? sdtContent = sdt.Element(XNames.W.sdtContent);

            if (sdtContent is null)
            {
                // A tag with no content, or with empty content, is dropped as a whole together
                // with its properties.
                sdt.Remove();

                continue;
            }

            List<XElement> content = sdtContent.Elements().ToList();

            if (!content.Any())
            {
                sdt.Remove();

                continue;
            }

            // The content is detached first so that ReplaceWith inserts the elements themselves,
            // not copies that would still hang under the old tag.
            sdtContent.Remove();

            sdt.ReplaceWith(content.ToArray());
        }
    }

    /// <summary>
    /// Replaces all "tracking elements" by just their contents
    /// and removes their properties.
    /// </summary>
    static void UnwrapTrackingElements(DocxPart part)
    {
        // The smart tag properties are removed first so they do not end up among the unwrapped
        // content.
        part.XRoot!.Descendants(XNames.W.smartTagPr).Remove();

        List<XElement> tags = part.XRoot!.Descendants(new[] { XNames.W.hyperlink, XNames.W.smartTag, XNames.W.dir, XNames.W.bdo }).ToList();
        tags.Reverse();

        foreach (XElement tag in tags)
        {
            List<XElement> content = tag.Elements().ToList();

            if (!content.Any())
            {
                tag.Remove();

                continue;
            }

            // Detaching the children before ReplaceWith keeps these same elements, which are now
            // in the parent, instead of clones.
            content.Remove();

            tag.ReplaceWith(content.ToArray());
        }
    }

    /// <summary>
    /// Replace all <see cref="XNames.MC.AlternateContent">alternative content</see> by
    /// what should be displayed by default.
    /// </summary>
    static void UnwrapAlternateContent(DocxPart part)
    {
        List<XElement> alternates = part.XRoot!.Descendants(XNames.MC.AlternateContent).ToList();
        alternates.Reverse();

        foreach (XElement alternate in alternates)
        {
            // A null list means there is no Choice; ReplaceWith(null) then simply removes the
            // whole alternate.
            List<XElement>? choice = alternate.Element(XNames.MC.Choice)?.Elements().ToList();

            if (choice is not null)
            {
                choice.Remove();
            }

            alternate.ReplaceWith(choice);
        }
    }

    /// <summary>
    /// Removes all bookmarks.
    /// </summary>
    static void RemoveBookmarks(DocxPart part)
    {
        part.XRoot!.Descendants(new[] { XNames.W.bookmarkStart, XNames.W.bookmarkEnd }).Remove();
    }

    /// <summary>
    /// Removes all custom XML together with its properties and range markers.
    /// </summary>
    static void RemoveCustomXml(DocxPart part)
    {
        part.XRoot!.Descendants(
            new[] { XNames.W.customXml, XNames.W.customXmlPr,
                    XNames.W.customXmlInsRangeStart, XNames.W.customXmlInsRangeEnd,
                    XNames.W.customXmlDelRangeStart, XNames.W.customXmlDelRangeEnd }
        ).Remove();
    }

    /// <summary>
    /// Replaces compound run content (<c>&lt;w:drawing&gt;</c>, <c>&lt;w:pict&gt;</c>, etc...)
    /// with flat parts of the "paragraph form" of the compound content.
    /// </summary>
    static void UnwrapElementsWithRunContent(DocxPart part)
    {
        var compoundRunContent
            = part.XRoot!.Descendants(new[] { XNames.W.@object, XNames.W.pict, XNames.W.drawing }).ToList();
        compoundRunContent.Reverse();

        foreach (XElement element in compoundRunContent)
        {
            // Each w:p found inside the drawing is one paragraph of its text form, and each
            // becomes its own line.
            List<XElement> paragraphForms = element.Descendants(XNames.W.p).ToList();

            if (!paragraphForms.Any())
            {
                element.Remove();

                continue;
            }

            // The children of the paragraphs, except their properties, are joined with a w:br
            // between them; for example, two paragraphs give first content, a break, then second
            // content.
            List<XElement> content
                = paragraphForms.Select(p => p.Elements().Where(e => e.Name != XNames.W.pPr))
                                .Join(new XElement(XNames.W.br))
                                .ToList();

            paragraphForms.SelectMany(p => p.Elements()).Remove();

            paragraphForms.Remove();

            // The first ancestor run is the nearest one; the code expects compound content to
            // always sit inside a run.
            XElement run = element.Ancestors(XNames.W.r).First();

            // If the element is the only non-property child, the whole run is replaced. Otherwise
            // the content goes after the run and the rest of the run stays.
            if (run.Elements().Count(e => e.Name != XNames.W.rPr) == 1)
            {
                run.ReplaceWith(content);
            }
            else
            {
                run.AddAfterSelf(content);
                element.Remove();
            }
        }
    }
}
