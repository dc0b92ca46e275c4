/*
 * Gives every comparison artifact a string key alongside its enum name. Serializers that honor
 * EnumMemberAttribute, such as DataContract serialization, write the key instead of the member
 * name. A member can therefore be renamed without changing stored keys, but editing a key string
 * changes what is written and read.
 */
using System.Runtime.Serialization;

namespace Lornetec.CompareTool.Core;

/// <summary>
/// Artifact categories (inputs, outputs, derived data). Each member carries its settings key
/// as the <see cref="EnumMemberAttribute.Value"/>.
/// </summary>
public enum ArtifactIdentifiers
{
    /// <summary>
    /// Members have no explicit numbers, so their integer values follow declaration order from
    /// zero; inserting a member shifts every later value wherever the integer rather than the key
    /// is stored.
    /// </summary>
    [EnumMember(Value = "ORIGINAL_INPUT")]
    Original,

    [EnumMember(Value = "REVISED_INPUT")]
    Revised,

    [EnumMember(Value = "TRACK_CHANGES_OUTPUT")]
    TrackChanges,

    [EnumMember(Value = "CHANGED_PAGES_OUTPUT")]
    ChangedPages,

    [EnumMember(Value = "SIDE_BY_SIDE_OUTPUT")]
    SideBySide,

    [EnumMember(Value = "SIDE_BY_SIDE_SINGLE_OUTPUT")]
    SideBySideSingle,

    [EnumMember(Value = "CHANGES_REPORT_OUTPUT")]
    ChangesReport,

    [EnumMember(Value = "DEPARTURES_TABLE_OUTPUT")]
    DeparturesTable,

    [EnumMember(Value = "AI_READY_REDLINE_OUTPUT")]
    AiReadyRedline,

    [EnumMember(Value = "ORIGINAL_HIGHLIGHTS_OUTPUT")]
    OriginalHighlights,

    [EnumMember(Value = "REVISED_HIGHLIGHTS_OUTPUT")]
    RevisedHighlights,

    [EnumMember(Value = "REDLINE_DOCX_FILE")]
    RedlineDocx,

    [EnumMember(Value = "REDLINE_PDF_FILE")]
    RedlinePdf,

    [EnumMember(Value = "REDLINE_PPTX_FILE")]
    RedlinePptx,

    [EnumMember(Value = "REDLINE_XLSX_FILE")]
    RedlineXlsx,

    [EnumMember(Value = "ORIGINAL_PDF_CACHE")]
    OriginalPdf,

    [EnumMember(Value = "REVISED_PDF_CACHE")]
    RevisedPdf,

    [EnumMember(Value = "SUMMARY_PAGE_FILE")]
    SummaryPage,

    [EnumMember(Value = "CHANGES_DATA_FILE")]
    Changes,

    [EnumMember(Value = "IDEAL_CHANGES_DATA")]
    IdealChangesData,

    [EnumMember(Value = "SUMMARY_DATA_FILE")]
    Summary,

    [EnumMember(Value = "SCROLLMAP_DATA_FILE")]
    Scrollmap,

    [EnumMember(Value = "ORIGINAL_TO_REVISION_SCROLLMAP")]
    OriginalToRevisionScrollmap,

    [EnumMember(Value = "MODIFIED_TO_REVISION_SCROLLMAP")]
    ModifiedToRevisionScrollmap,

    /// <summary>
    /// The three-pane viewer's processed copies of the input documents; the viewer generates them
    /// on demand.
    /// </summary>
    [EnumMember(Value = "ORIGINAL_PROCESSED_DOCX")]
    OriginalProcessedDocx,

    /// <summary>
    /// As the last member, this is where a new artifact keeps every existing integer value
    /// unchanged; adding one earlier in the list would shift them.
    /// </summary>
    [EnumMember(Value = "REVISED_PROCESSED_DOCX")]
    RevisedProcessedDocx
}
