/*
 * Finds the thumbnail image parts in a presentation package and reports each one during a scan.
 * During cleaning it deletes each one unless the policy preserves it. Scan and Clean both use
 * GetThumbnails, so they see the same set of parts.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class Thumbnails : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (var thumb in GetThumbnails(doc))
        {
            report.Add(new MetadataEntry.Thumbnail("Thumbnail image present"));
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // ToList takes a snapshot first, so deleting parts inside the loop does not change the
        // sequence being enumerated.
        foreach (var thumb in GetThumbnails(doc).ToList())
        {
            var entry = new MetadataEntry.Thumbnail("Thumbnail image present");
            var action = policy.GetAction(report.Path, entry);
            switch (action)
            {
                case CleaningAction.Preserve:
                    break;
                case CleaningAction.Remove:
                // StringReplace has no separate handling for an image and deletes the part just
                // like Remove.
                case CleaningAction.StringReplace:
                    doc.DeletePart(thumb);
                    break;
                default:
                    throw new InvalidOperationException("Unexpected action for thumbnails: " + action.GetType().Name);
            }
            // Every thumbnail is recorded with its chosen action, including preserved ones.
            report.Add(entry, action);
        }
    }

    private static IEnumerable<ThumbnailPart> GetThumbnails(PresentationDocument doc)
    {
        return doc.GetPartsOfType<ThumbnailPart>();
    }
}
