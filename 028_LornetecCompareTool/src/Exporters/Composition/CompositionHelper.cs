/*
 * Trims the target file name before running the export composer and returns only the path of the
 * composed file.
 */
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.Composition;

internal static class CompositionHelper
{
    public static FilePath RunWithSafeFileName(
        ExportAdditionalPagesComposer composer,
        FilePath primaryDocument,
        FileName targetFileName,
        params ExportAdditionalPagesComposer.SummaryReport[] reports)
    {
        // The 255 limit is applied here, so any composition step that calls this helper passes the
        // composer the same bounded name.
        var safeFileName = targetFileName.TrimToLengthWithBalancedTrimming(255, true);
        var output = composer.Run(
            primaryDocument,
            safeFileName,
            reports);
        return output.FilePath;
    }
}
