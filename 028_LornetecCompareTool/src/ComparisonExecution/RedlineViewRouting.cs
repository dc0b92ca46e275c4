/*
 * Decides whether a redline comparison supports a side-by-side view. ComparesForView is checked
 * before comparing, using the context and the compare config. ComparedForView and HasView are
 * checked afterwards, using the response and the result. NotComparedForView supplies the exception
 * for a view requested where none was produced.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.Dms;
using Lornetec.Docx.Compare.Config;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonExecution;

internal static class RedlineViewRouting
{
    /// <summary>
    /// Whether this comparison is compared for its side-by-side view: a foreground DOCX/RTF comparison to
    /// <see cref="ComparisonOutput.Redline"/> with no next action, not part of a bulk compare,
    /// and neither the Modified nor the Benchmark compatibility mode.
    /// </summary>
    public static bool ComparesForView(
        PreprocessedComparisonContext context, DocxCompareConfig config)
    {
        // Every condition must hold. For example, a .docx left input with a .pdf right input fails
        // the extension check, so the method returns false.
        return context.OutputType == ComparisonOutput.Redline
               && context.Settings.NextActionId == ExporterId.None
               && ! context.Settings.BulkCompare
               && ! context.Settings.IsBackgroundJob
               && config.DocxCompareCompatibilityMode is not (DocxCompareCompatibilityMode.PreserveFormatting or DocxCompareCompatibilityMode.Legacy)
               && IsProcessedByDocxCompare(context.LeftInput.OriginalFileName.Extension)
               && IsProcessedByDocxCompare(context.RightInput.OriginalFileName.Extension);
    }

    public static NotSupportedException NotComparedForView() =>
        new("This redline was not compared for its side-by-side view (its inputs or settings don't support one)");

    public static bool ComparedForView(DocxCompareResponse? response)
    {
        // A null response, or a response missing either source path, counts as not compared for
        // view.
        return response is not null
               && response.LeftSourcePath is not null
               && response.RightSourcePath is not null;
    }

    public static bool HasView(DocxRedlineComparisonResult redline)
    {
        // A view also needs the change-list generation task, so a compared redline without one
        // still has no view.
        return ComparedForView(redline.Response) && redline.ChangeListGenerationTask is not null;
    }

    private static bool IsProcessedByDocxCompare(FileExtension originalFileExtension)
    {
        // Only the DOCX and RTF extensions pass; the original file name is checked, not any
        // converted file.
        return originalFileExtension is FileExtension.Docx or FileExtension.Rtf;
    }
}
