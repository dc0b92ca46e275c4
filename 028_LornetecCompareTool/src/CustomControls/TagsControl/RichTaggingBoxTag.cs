/*
 * Placeholders a tagging box can offer: date and time, output type, and each document's name,
 * version, id and file type.
 */
namespace Lornetec.CompareTool.CustomControls.TagsControl;

public enum RichTaggingBoxTag
{
    Date,
    DateAndTime,
    OriginalDisplayName,
    OriginalDocumentName,
    OriginalDocumentVersion,
    OriginalDocumentId,
    ModifiedDisplayName,
    ModifiedDocumentName,
    ModifiedDocumentVersion,
    ModifiedDocumentId,
    OutputType,
    OriginalDocumentFileType,
    ModifiedDocumentFileType,
    Time
}
