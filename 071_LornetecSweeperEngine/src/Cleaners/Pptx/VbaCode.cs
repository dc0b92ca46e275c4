/*
 * Detects a VBA project part attached to the presentation part. During cleaning it reports that
 * part and deletes it unless the policy preserves it. Only one such part is checked, so at most
 * one entry is added per document.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class VbaCode : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        var vbaPart = doc.PresentationPart?.VbaProjectPart;
        if (vbaPart is null)
            return;

        report.Add(new MetadataEntry.VbaCode("VBA project present"));
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        var vbaPart = doc.PresentationPart?.VbaProjectPart;
        if (vbaPart is null)
            return;

        var entry = new MetadataEntry.VbaCode("VBA project present");
        var action = policy.GetAction(report.Path, entry);
        // The entry is recorded before the switch, so it stays in the report even if the default
        // branch throws.
        report.Add(entry, action);
        switch (action)
        {
            case CleaningAction.Preserve:
                break;
            case CleaningAction.Remove:
            case CleaningAction.StringReplace:
                // The part is deleted through its parent presentation part, the same part it was
                // looked up from.
                doc.PresentationPart?.DeletePart(vbaPart);
                break;
            default:
                // Any action other than Preserve, Remove or StringReplace is rejected.
                throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
        }
    }
}
