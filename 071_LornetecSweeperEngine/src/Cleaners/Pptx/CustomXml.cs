/*
 * Detects custom XML parts related directly to the package. Clean accepts only Remove, which
 * deletes all of them, and Preserve, which keeps them. Any other action throws before the entry is
 * reported.
 */
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class CustomXml : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        if (doc.GetPartsOfType<CustomXmlPart>().Any())
        {
            report.Add(new MetadataEntry.CustomXml());
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // This one snapshot serves both the empty check and the deletion loop, so deleting cannot
        // disturb enumeration.
        var parts = doc.GetPartsOfType<CustomXmlPart>().ToList();

        if (parts.Count == 0)
        {
            return;
        }

        var entry = new MetadataEntry.CustomXml();
        var action = policy.GetAction(report.Path, entry);

        switch (action)
        {
            case CleaningAction.Remove: parts.ForEach(p => doc.DeletePart(p)); break;
            case CleaningAction.Preserve: break;
            // The message names the runtime type of the action, for example a StringReplace
            // action.
            default: throw new System.InvalidOperationException("Unexpected action for custom XML parts: " + action.GetType().Name);
        }

        report.Add(entry, action);
    }
}
