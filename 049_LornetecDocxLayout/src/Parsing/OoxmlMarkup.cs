using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Classifies paragraph-content markup that carries no displayable inline of its own.
/// </summary>
internal static class OoxmlMarkup
{
    /// <summary>Bookmark and comment anchors, proofing marks, permission ranges, and custom-XML and
    /// smart-tag properties: markup that produces no inline.</summary>
    internal static bool IsNoOpMarker(OpenXmlElement child) => child.LocalName switch
    {
        "lastRenderedPageBreak" or "proofErr" or "bookmarkStart" or "bookmarkEnd"
        or "customXmlPr"
        or "commentRangeStart" or "commentRangeEnd" or "commentReference"
        or "permStart" or "permEnd" or "smartTagPr" => true,
        _ => false,
    };

    /// <summary>CustomXml and move <c>*RangeStart</c>/<c>*RangeEnd</c> markers; kept separate from
    /// <see cref="IsNoOpMarker"/>.</summary>
    internal static bool IsRevisionRangeMarker(OpenXmlElement child) => child.LocalName switch
    {
        "customXmlInsRangeStart" or "customXmlDelRangeStart" or "customXmlInsRangeEnd" or "customXmlDelRangeEnd"
        or "customXmlConflictInsRangeStart" or "customXmlConflictDelRangeStart"
        or "customXmlConflictInsRangeEnd" or "customXmlConflictDelRangeEnd"
        or "customXmlMoveFromRangeStart" or "customXmlMoveFromRangeEnd"
        or "customXmlMoveToRangeStart" or "customXmlMoveToRangeEnd"
        or "moveFromRangeStart" or "moveFromRangeEnd"
        or "moveToRangeStart" or "moveToRangeEnd" => true,
        _ => false,
    };

    /// <summary>All contentless markers: the no-op markers and the revision range markers.</summary>
    internal static bool IsContentlessMarker(OpenXmlElement child)
        => IsNoOpMarker(child) || IsRevisionRangeMarker(child);
}
