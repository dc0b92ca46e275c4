/*
 * Supplies fixed column headings and a default report title, and maps raw operation and token kind
 * strings to display labels. The two lookup methods return the mapped label only when display
 * labels are requested and the kind is a key in the matching table. Otherwise they return the raw
 * kind unchanged, so unknown kinds still render.
 */
namespace Lornetec.ComparisonData.Reporting;

using System.Collections.Generic;

/// <summary>
/// Fixed English report labels.
/// </summary>
public static class ReportLabels
{
    public const string ColumnNumber = "No.";

    public const string ColumnPage = "Page";

    public const string ColumnLocation = "Location";

    public const string ColumnChangeType = "Change Type";

    public const string ColumnContentType = "Content Type";

    public const string ColumnTag = "Tag";

    public const string ColumnNotes = "Notes";

    public const string ColumnText = "Text";

    public const string DefaultReportTitle = "Changes Report";

    /// <summary>
    /// Several kinds share one label. Both move kinds read Moved, both match kinds read Matched,
    /// and the three modification kinds read Modified, so the label alone cannot tell them apart.
    /// Keys use the default case-sensitive string comparer.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, string> OperationKindDisplayLabels =
        new Dictionary<string, string>
        {
            ["replacement"] = "Replaced",
            ["insertion"] = "Inserted",
            ["deletion"] = "Deleted",
            ["move-origin"] = "Moved",
            ["move-destination"] = "Moved",
            ["style-replacement"] = "Styled",
            ["match"] = "Matched",
            ["inline-sub-match"] = "Matched",
            ["ignored-region"] = "Ignored",
            ["modification"] = "Modified",
            ["formula-modification"] = "Modified",
            ["sheet-label-modification"] = "Modified",
        };

    /// <summary>
    /// The text entry reuses ColumnText, so it always equals that heading. The four break kinds
    /// collapse to Break, and both hyperlink kinds collapse to Link. The softHyphen key is
    /// camel-case, so a lookup must use that exact spelling.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, string> TokenKindDisplayLabels =
        new Dictionary<string, string>
        {
            ["text"] = ColumnText,
            ["text-box"] = "Text Box",
            ["region"] = "Region",
            ["container"] = "Group",
            ["image"] = "Image",
            ["bookmark"] = "Bookmark",
            ["table-of-contents"] = "TOC",
            ["table"] = "Table",
            ["table-cell"] = "Cell",
            ["table-row"] = "Row",
            ["table-column"] = "Column",
            ["symbol"] = "Symbol",
            ["numbering"] = "List Marker",
            ["page-number"] = "Page Number",
            ["tab"] = "Tab",
            ["break-paragraph"] = "Break",
            ["break-page"] = "Break",
            ["break-line"] = "Break",
            ["break-column"] = "Break",
            ["hyperlink-internal"] = "Link",
            ["hyperlink-external"] = "Link",
            ["comment-anchor"] = "Comment",
            ["footnote-reference"] = "Footnote Ref",
            ["page-reference"] = "Page Ref",
            ["dynamic-content"] = "Dynamic Field",
            ["endnote-reference"] = "Endnote Ref",
            ["math"] = "Math",
            ["softHyphen"] = "Soft Hyphen",
            ["paragraph"] = "Paragraph",
            ["page-count"] = "Page Count",
            ["elastic-cell"] = "Cell",
            ["elastic-cell-range"] = "Cells",
            ["elastic-vector-range"] = "Range",
            ["elastic-row"] = "Row",
            ["elastic-column"] = "Column",
            ["elastic-image"] = "Image",
            ["elastic-chart"] = "Chart",
            ["text-meta-formula"] = "Formula",
            ["text-meta-slide-note"] = "Note",
            ["worksheet"] = "Worksheet",
            ["worksheet-label"] = "Worksheet Name",
            ["shape"] = "Shape",
            ["slide"] = "Slide",
        };

    /// <summary>
    /// For example, ("insertion", true) gives Inserted, while ("insertion", false) and ("custom",
    /// true) both return the input. A null kind with display labels on throws from the dictionary
    /// lookup.
    /// </summary>
    public static string OperationKindLabel(string kind, bool useDisplayLabels) =>
        useDisplayLabels && OperationKindDisplayLabels.TryGetValue(kind, out var label) ? label : kind;

    /// <summary>
    /// Uses the same fallback over the token table, so ("table-cell", true) gives Cell and an
    /// unmapped kind passes through.
    /// </summary>
    public static string TokenKindLabel(string kind, bool useDisplayLabels) =>
        useDisplayLabels && TokenKindDisplayLabels.TryGetValue(kind, out var label) ? label : kind;
}
