/*
 * Reports whether a document, or a single part, contains tracked-change markup by scanning the XML
 * of each part for element names from two fixed sets. One set holds content revisions such as
 * insertions, deletions, moves and cell changes, and the other holds property revisions, the
 * *Change elements. The document-level methods run the part-level check over every content part,
 * then over the styles part when one exists, and stop at the first match. Because the combined set
 * is used, a part counts as having tracked revisions if it holds either kind.
 */
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Processor;

using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

/// <summary>
/// Determine revisions in a document.
/// </summary>
public static class TrackedRevisionHelper
{
    /// <summary>
    /// Elements that mark inserted, deleted or moved content, including range start and end markers
    /// and table cell changes.
    /// </summary>
    private static readonly HashSet<XName> ContentRevisionElementNames = new HashSet<XName>
        {
            XNames.W.cellDel,
            XNames.W.cellIns,
            XNames.W.cellMerge,
            XNames.W.customXmlDelRangeEnd,
            XNames.W.customXmlDelRangeStart,
            XNames.W.customXmlInsRangeEnd,
            XNames.W.customXmlInsRangeStart,
            XNames.W.del,
            XNames.W.delInstrText,
            XNames.W.delText,
            XNames.W.ins,
            XNames.W.moveFrom,
            XNames.W.moveFromRangeEnd,
            XNames.W.moveFromRangeStart,
            XNames.W.moveTo,
            XNames.W.moveToRangeEnd,
            XNames.W.moveToRangeStart,
        };

    /// <summary>
    /// Elements that keep the former properties of paragraphs, runs, sections, tables, rows, cells
    /// or numbering.
    /// </summary>
    private static readonly HashSet<XName> StyleRevisionElementNames = new HashSet<XName>
        {
            XNames.W.numberingChange,
            XNames.W.pPrChange,
            XNames.W.rPrChange,
            XNames.W.sectPrChange,
            XNames.W.tblGridChange,
            XNames.W.tblPrChange,
            XNames.W.tblPrExChange,
            XNames.W.tcPrChange,
            XNames.W.trPrChange,
        };

    /// <summary>
    /// Union of both sets, built once when the type is initialised.
    /// </summary>
    private static readonly HashSet<XName> AllRevisionElements = ContentRevisionElementNames
        .Union(StyleRevisionElementNames)
        .ToHashSet();

    public static bool HasTrackedRevisions(IReadOnlyDocxDocument doc)
    {
        // The styles part may be null, so it is checked only when present; with no matching
        // content part and no styles part the result is false.
        return doc.ContentParts.Any(PartHasTrackedRevisions)
            || (doc.MainDocxPart.StylesPart != null
                && PartHasTrackedRevisions(doc.MainDocxPart.StylesPart));
    }

    public static bool HasStyleRevisions(IReadOnlyDocxDocument doc)
    {
        return doc.ContentParts.Any(PartHasStyleRevisions)
            || (doc.MainDocxPart.StylesPart != null
                && PartHasStyleRevisions(doc.MainDocxPart.StylesPart));
    }

    public static bool PartHasTrackedRevisions(IReadOnlyDocxPart part)
    {
        // Walks every descendant of the part root, so a revision nested anywhere in the tree is
        // found.
        return part.XRoot.AssertNotNull()
            .Descendants()
            .Any(e => e.Name.IsAnyOf(AllRevisionElements));
    }

    public static bool PartHasStyleRevisions(IReadOnlyDocxPart part)
    {
        return part.XRoot.AssertNotNull()
            .Descendants()
            .Any(e => e.Name.IsAnyOf(StyleRevisionElementNames));
    }

    public static bool PartHasContentRevisions(IReadOnlyDocxPart part)
    {
        return part.XRoot.AssertNotNull()
            .Descendants()
            .Any(e => e.Name.IsAnyOf(ContentRevisionElementNames));
    }
}
