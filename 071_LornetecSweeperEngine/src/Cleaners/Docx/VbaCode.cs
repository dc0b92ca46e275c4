/*
 * Reports a VBA project in the main document part during a scan, and during cleaning either
 * removes it or keeps it, depending on the policy's action. Both methods return at once, adding
 * nothing to the report, when the main part has no VBA project.
 */
using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
///     Handles cleaning/scanning of <see cref="DocxDocument.VbaProjectPart" />
/// </summary>
internal sealed class VbaCode : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        if (doc.MainDocxPart.HasVbaProject == false)
        {
            return;
        }

        var entry = new MetadataEntry.VbaCode("VBA project present");
        report.Add(entry);
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        if (doc.MainDocxPart.HasVbaProject == false)
        {
            return;
        }

        var entry = new MetadataEntry.VbaCode("VBA project present");
        var action = policy.GetAction(report.Path, entry);
        report.Add(entry, action);

        switch (action)
        {
            case CleaningAction.Preserve:
                break;

            case CleaningAction.Remove:
            // StringReplace is handled the same as Remove, so the VBA project is dropped from the
            // main part.
            case CleaningAction.StringReplace:
                doc.MainDocxPart.RemoveVbaProject();
                break;

            // Any other action throws, and the message names the action's runtime type.
            default:
                throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
        }
    }
}
