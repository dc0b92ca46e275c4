/*
 * Detects ribbon customization parts related directly to the package. Clean asks the policy for an
 * action on a CustomUI entry and deletes every such part only when that action is Remove. It then
 * reports the entry with whatever action was chosen.
 */
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class CustomUi : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        if (HasCustomUi(doc))
        {
            report.Add(new MetadataEntry.CustomUI());
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        if (!HasCustomUi(doc))
        {
            return;
        }

        var entry = new MetadataEntry.CustomUI();
        var action = policy.GetAction(report.Path, entry);

        if (action is CleaningAction.Remove)
        {
            // ToList copies the parts first so that deleting them does not disturb the
            // enumeration.
            foreach (var customUiPart in doc.GetPartsOfType<CustomUIPart>().ToList())
            {
                doc.DeletePart(customUiPart);
            }
        }

        report.Add(entry, action);
    }

    private static bool HasCustomUi(PresentationDocument doc) => doc.GetPartsOfType<CustomUIPart>().Any();
}
