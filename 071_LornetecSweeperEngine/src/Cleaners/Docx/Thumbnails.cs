/*
 * Reports a DOCX thumbnail image during a scan, and during cleaning either removes it or keeps it,
 * depending on the policy's action for that entry. Both methods return at once with no report
 * entry when the document has no thumbnail.
 */
using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
///     Handles cleaning/scanning of <see cref="DocxDocument.ThumbnailPart" />
/// </summary>
internal sealed class Thumbnails : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        if (doc.HasThumbnail == false)
        {
            return;
        }

        var entry = new MetadataEntry.Thumbnail("Thumbnail image present");
        report.Add(entry);
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        if (doc.HasThumbnail == false)
        {
            return;
        }

        var entry = new MetadataEntry.Thumbnail("Thumbnail image present");
        // The entry and its action are recorded before anything changes, so the report lists the
        // thumbnail even when it is preserved.
        var action = policy.GetAction(report.Path, entry);
        report.Add(entry, action);

        switch (action)
        {
            case CleaningAction.Preserve:
                break;

            case CleaningAction.Remove:
            // StringReplace is handled the same as Remove, so the thumbnail is deleted.
            case CleaningAction.StringReplace:
                if (doc.HasThumbnail)
                {
                    doc.RemoveThumbnail();
                }

                break;

            default:
                throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
        }
    }
}
