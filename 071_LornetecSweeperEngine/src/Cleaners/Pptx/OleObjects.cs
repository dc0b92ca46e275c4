/*
 * Finds every OLE object element on each slide of a presentation and either reports it or strips
 * it according to the policy. Scan and Clean share GetOleObjects, which pairs each element with
 * its slide part and a label built from the slide's URI and the ProgId. In Clean, each object is
 * turned into a MetadataEntry.OleObject and the policy is asked for an action. For Remove or
 * StringReplace, the slide's relationship that the object points at is deleted first, then the
 * element itself. Each object is reported with the action taken.
 */
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class OleObjects : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (var entry in GetOleObjects(doc))
        {
            report.Add(new MetadataEntry.OleObject(entry.Label));
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // The lazy sequence is copied with ToList because the loop removes elements from the slide
        // trees it walks.
        foreach (var entry in GetOleObjects(doc).ToList())
        {
            var meta = new MetadataEntry.OleObject(entry.Label);
            var action = policy.GetAction(report.Path, meta);

            switch (action)
            {
                case CleaningAction.Preserve:
                    break;

                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    // The id is read while the element is still on the slide, and the target it
                    // points at is dropped along with it.
                    DeleteExternalString(entry.Part, entry.OleObject);
                    entry.OleObject.Remove();
                    break;

                default:
                    throw new InvalidOperationException($"Unexpected action for OLE objects: {action.GetType().Name}");
            }

            report.Add(meta, action);
        }
    }

    private static IEnumerable<OleObjectInfo> GetOleObjects(PresentationDocument doc)
    {
        var presentationPart = doc.PresentationPart;
        return presentationPart?.SlideParts.SelectMany(ExtractForPart)
               ?? Enumerable.Empty<OleObjectInfo>();

        static IEnumerable<OleObjectInfo> ExtractForPart(SlidePart part)
        {
            var slide = part.Slide;
            return slide?.Descendants<DocumentFormat.OpenXml.Presentation.OleObject>()
                           .Select(ole => new OleObjectInfo(part, ole, BuildLabel(part, ole)))
                   ?? Enumerable.Empty<OleObjectInfo>();
        }
    }

    /// <summary>
    /// With part URI "/ppt/slides/slide2.xml" and no ProgId, this yields
    /// "/ppt/slides/slide2.xml:OLE object".
    /// </summary>
    private static string BuildLabel(SlidePart part, DocumentFormat.OpenXml.Presentation.OleObject ole)
    {
        var slidePath = part.Uri.ToString() ?? "Slide";
        var progId = ole.ProgId?.Value;

        if (!string.IsNullOrWhiteSpace(progId))
        {
            return $"{slidePath}:{progId}";
        }

        return $"{slidePath}:OLE object";
    }

    /// <summary>
    /// An id can name an embedded part, which is deleted, or an external relationship, which is
    /// unlinked. If it names neither, nothing happens.
    /// </summary>
    private static void DeleteExternalString(SlidePart part, DocumentFormat.OpenXml.Presentation.OleObject ole)
    {
        var relationshipId = ole.GetAttribute("id", "http://schemas.openxmlformats.org/officeDocument/2006/relationships").Value;

        if (string.IsNullOrWhiteSpace(relationshipId))
        {
            return;
        }

        if (part.TryGetPartById(relationshipId, out _))
        {
            part.DeletePart(relationshipId);
        }
        else if (part.ExternalRelationships.Any(r => r.Id == relationshipId))
        {
            part.DeleteExternalRelationship(relationshipId);
        }
    }

    private sealed record OleObjectInfo(
        SlidePart Part,
        DocumentFormat.OpenXml.Presentation.OleObject OleObject,
        string Label);
}
