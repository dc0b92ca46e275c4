using Lornetec.CompareRunner;
using Lornetec.CompareTool.PrecomputedRedline;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonProgress;

public static class ComparisonContextExtensions
{
    /// <summary>
    /// A precomputed revision on either side means the comparison cannot be rerun from the source
    /// documents.
    /// </summary>
    public static bool HasInputFiles(this IComparisonContext context) =>
        context.LeftInput is not PrecomputedRevisionInputFile && context.RightInput is not PrecomputedRevisionInputFile;

    /// <summary>
    /// Returns settings for a rerun with the given redline profile, or null when that rerun is not
    /// allowed.
    /// </summary>
    public static ComparisonLaunchSettings? SettingsForRerun(
        this IComparisonContext context,
        RedlineProfile profile,
        bool swapDocuments
    )
    {
        // With real input files, any setting may change. The precomputed revision is cleared so
        // the rerun compares the inputs again.
        if (HasInputFiles(context))
        {
            return context.Settings.CloneForNewComparison() with
            {
                RedlineProfile = profile,
                PrecomputedRevision = null
            };
        }

        // For precomputed results, only the profile may change, so a swap or a profile with a
        // different name is refused.
        if (swapDocuments || profile.Name != context.Settings.RedlineProfile.Name)
        {
            // Reruns from ['Clipboard Data'][.../compare_results] have intentionally
            // limited functionality. Rerun exists to change comparison settings and
            // be able to edit the comparison arguments json before rerunning with
            // the changed settings. Because currently we wouldn't be able to do that
            // and also support sharing surgical diff comparison results view we only
            // allow changing the redline profile.
            return null;
        }

        // Here the profile name is unchanged and there is no swap, so the precomputed revision is
        // kept.
        return context.Settings.CloneForNewComparison() with
        {
            RedlineProfile = profile
        };
    }

    /// <summary>
    /// Spreadsheet comparisons never produce PDF output, even when Pdf or All is requested.
    /// </summary>
    public static bool RequiresPdfOutput(this ComparisonContext context) =>
        context.Settings.OutputType.IsAnyOf(ComparisonOutput.Redline, ComparisonOutput.ChangedPages) &&
        !context.IsExcelComparison();

    /// <summary>
    /// Both sides must be workbooks. A workbook compared against a document does not count as an
    /// Excel comparison.
    /// </summary>
    public static bool IsExcelComparison(this ComparisonContext context) =>
        context.LeftInput.OriginalFileName.ToString().IsExcelWorkbook() &&
        context.RightInput.OriginalFileName.ToString().IsExcelWorkbook();

    public static bool IsPowerPointComparison(this ComparisonContext context) =>
        context.LeftInput.OriginalFileName.ToString().IsPowerPointPresentation() &&
        context.RightInput.OriginalFileName.ToString().IsPowerPointPresentation();

    /// <summary>
    /// Checks PowerPoint first, then Excel, and falls back to Docx for every other combination,
    /// including mixed file types.
    /// </summary>
    public static FileExtension RedlineOutputExtension(this ComparisonContext context)
    {
        if (context.IsPowerPointComparison())
        {
            // if ever we support comparing an .ppsx with a .pptx, for now that's not possible
            return FileExtension.Pptx;
        }

        return context.IsExcelComparison()
            ? FileExtension.Xlsx
            : FileExtension.Docx;
    }
}
