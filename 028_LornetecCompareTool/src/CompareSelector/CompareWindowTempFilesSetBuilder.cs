/*
 * Builds the temp file set for a compare window from a preprocessed context and a PDF compare
 * response, keyed by the context id. The scrollmap always comes from the response. The change list
 * is either the response's changes file or, when HideChanges is set, a newly written empty change
 * set in the session's temp location. Build is virtual, so subclasses can replace it.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.Json;
using Lornetec.PDF.Compare.Changes;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.CompareSelector;

public class CompareWindowTempFilesSetBuilder
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CompareWindowTempFilesSetBuilder));

    /// <summary>
    /// Builder files for compare window
    /// </summary>
    public virtual CompareWindowTempFilesSet Build(
        PreprocessedComparisonContext context,
        PdfCompareResponse response)
    {
        var tempLocationId = context.Id.Value;

        var scrollmap = TempFile.From(response.ScrollMapPath);

        TempFile changelist;

        if (context.Settings.HideChanges)
        {
            changelist = TempFileFactory
                .ForSession(context.Id.Value)
                .FromFileName("changes.json");

            // Writes an empty change set, so the window still gets a valid changes file but shows
            // no changes.
            IoTools.WriteAllText(
                changelist.FilePath,
                ChangeSet
                    .Build([])
                    .ToJsonWithDefaultDecimalPlacesLimit()
            );
        }
        else
        {
            changelist = TempFile.From(response.ChangesPath);
        }

        // Logs both paths with byte lengths to help check the result files.
        Log.Debug(
            "Compare result files:\n" +
            $"[{changelist}][{changelist.Length}B]\n" +
            $"[{scrollmap}][{scrollmap.Length}B]"
        );

        return new CompareWindowTempFilesSet(tempLocationId, scrollmap, changelist);
    }
}
