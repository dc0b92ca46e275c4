/*
 * Classifies structured document tags as block-level or run-level from where they sit in the tree,
 * and names well-known tags from their document-part gallery value.
 */
using Lornetec.Docx.Schema.XNames;
using static Lornetec.Utilities.NetStandard.Extensions.MiscExtensions;

using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Utils;

public static class SdtUtils
{
    /// <summary>
    /// Classification is by the immediate parent name; under sdtContent the enclosing sdt's level applies. An sdt under a cell, text box, body,
    /// header, footer or note is Block. Other listed parents give Run.
    /// </summary>
    public static SdtLevel GetSdtLevel(IReadOnlyXElement sdt)
    {
        var parent = sdt.Parent.AssertNotNull().Name;
        if (parent == W.p)
        {
            return SdtLevel.Run;
        }

        if (parent == W.sdtContent)
        {
            // The grandparent is the enclosing sdt, so nested tags keep recursing upward until a
            // parent that is not sdtContent decides.
            return GetSdtLevel(sdt.Parent.AssertNotNull().Parent.AssertNotNull());
        }

        if (parent == W.tbl)
        {
            return SdtLevel.Run;
        }

        if (parent == W.tr)
        {
            return SdtLevel.Run;
        }

        if (parent == W.tc)
        {
            return SdtLevel.Block;
        }

        if (parent == W.hyperlink)
        {
            return SdtLevel.Run;
        }

        if (parent == W.txbxContent)
        {
            return SdtLevel.Block;
        }

        if (parent == W.body)
        {
            return SdtLevel.Block;
        }

        if (parent == W.hdr)
        {
            return SdtLevel.Block;
        }

        if (parent == W.ftr)
        {
            return SdtLevel.Block;
        }

        if (parent == W.footnote)
        {
            return SdtLevel.Block;
        }

        if (parent == W.endnote)
        {
            return SdtLevel.Block;
        }

        if (parent == DR.complexFieldContent)
        {
            return SdtLevel.Run;
        }

        if (parent == DR.complexFieldInstructions)
        {
            return SdtLevel.Run;
        }

        // Any parent not listed above throws rather than defaulting to one level.
        throw new InvalidOperationException($"unhandled sdt parent: {parent}");
    }

    public static bool IsBlockLevel(XElement element)
    {
        // Finds the nearest ancestor that is either a paragraph or text-box content; the variable
        // holds that ancestor, not an sdt.
        var sdt = element.Ancestors().FirstOrDefault(a => a.Name is { } firstName && (firstName == W.p || firstName == W.txbxContent));
        // Result is false only when the nearest such ancestor is a paragraph. An element inside a
        // text box that itself sits in a paragraph finds txbxContent first, so it is block; no
        // match at all also counts as block.
        return sdt == null || sdt.Name is not { } lastName || lastName != W.p;
    }

    /// <summary>
    /// A missing sdtPr, docPartObj, docPartGallery or val yields null and maps to Other; gallery
    /// names match exactly and case-sensitively.
    /// </summary>
    public static SdtType GetSdtType(IReadOnlyXElement sdt) => sdt.Element(XNames.W.sdtPr)?.Element(XNames.W.docPartObj)?.Element(XNames.W.docPartGallery)?.Attribute(XNames.W.val)?.Value switch
    {
        "Table of Contents" => SdtType.TableOfContents,
        "Watermarks" => SdtType.WaterMark,
        "Cover Pages" => SdtType.CoverPage,
        _ => SdtType.Other
    };
}
