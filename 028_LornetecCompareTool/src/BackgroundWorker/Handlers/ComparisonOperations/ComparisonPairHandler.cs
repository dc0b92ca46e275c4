/*
 * Launches a two-sided comparison either as a background job or in the interactive UI, and returns
 * an identifier for it. Handle records telemetry, packs the request into
 * ComparisonPairLauncherParams, then branches on IsBackgroundJob. The job service gets the params
 * as they are. The interactive path first extracts selections through PreLaunchExtractionService,
 * then launches the UI with a new ComparisonId. The result is a job ID, a comparison ID, an empty
 * string for a single-sided launch without a quick-compare action, or error text starting with
 * "ERR:".
 */
using log4net;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.BackgroundWorker.Services;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.ComparisonOperations;

public class ComparisonPairHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ComparisonPairHandler));

    private readonly JobOperationsService _backgroundJobService;
    private readonly IMainUiLauncher _uiLauncherService;
    private readonly PreLaunchExtractionService _extractionService;

    public ComparisonPairHandler(
        JobOperationsService backgroundJobService,
        IMainUiLauncher uiLauncherService,
        PreLaunchExtractionService extractionService)
    {
        _backgroundJobService = backgroundJobService;
        _uiLauncherService = uiLauncherService;
        _extractionService = extractionService;
    }

    /// <summary>
    /// Blocks the calling thread on Handle and returns the same string.
    /// </summary>
    [Obsolete("Blocking operation, use HandleAsync instead")]
    public string HandleSync(ComparisonPair comparePair)
    {
        return this.Handle(comparePair).GetAwaiter().GetResult();
    }

    public async Task<string> Handle(ComparisonPair comparePair)
    {

        var action = StartArgsType.UriSourceAsJsonWithResourceIds;
        StartArgSource source = StartArgSource.ALPHA_SERVICE_IPC;

        var loggingDto = LoggingDtoBuilder.BuildForStartArgs(action, source.ToString());

        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);

        var launcherParams = new ComparisonPairLauncherParams(
            comparePair.OriginalResourceIdentifier,
            comparePair.ModifiedResourceIdentifier,
            comparePair.Run,
            comparePair.HideChanges ?? false,
            comparePair.ProfileName,
            OlderPassword: comparePair.OlderPassword,
            NewerPassword: comparePair.NewerPassword,
            OlderSelectionJson: comparePair.OlderSelectionJson,
            NewerSelectionJson: comparePair.NewerSelectionJson,
            Target: comparePair.Target);

        // Log profile information if specified
        if (!string.IsNullOrEmpty(comparePair.ProfileName))
        {
            Log.Info($"Profile specified in comparison request: {comparePair.ProfileName}");
        }

        if (comparePair.IsBackgroundJob)
        {
            // Selection JSON is not extracted on this branch; the job service receives it
            // unchanged.
            var result = await _backgroundJobService.LaunchBackgroundComparisonAsync(launcherParams).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                // Check if the error is a structured error that should be returned to the caller
                if (result.ErrorMessage != null && result.ErrorMessage.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    // An error prefixed with "ERR:" (ordinal, case-sensitive) is returned as the
                    // result string instead of thrown. The log keeps only the first 100
                    // characters, so a 250-character message logs 100 characters followed by
                    // "...". Any other failure, including a null message, becomes an
                    // InvalidOperationException.
                    Log.Info($"Returning structured error from background comparison launch: {result.ErrorMessage.Substring(0, Math.Min(100, result.ErrorMessage.Length))}...");
                    return result.ErrorMessage;
                }
                throw new InvalidOperationException($"Failed to launch background comparison: {result.ErrorMessage}");
            }

            Log.Info($"Background comparison launched with ID: {result.JobId}");
            return result.JobId;
        }
        else
        {
            var id = this.LaunchInteractiveComparison(launcherParams);
            Log.Info($"Interactive comparison context created with ID: {id}");
            return id;
        }
    }

    private string LaunchInteractiveComparison(ComparisonPairLauncherParams launcherParams)
    {
        try
        {
            // Extraction is awaited synchronously because this method is synchronous, and its
            // exceptions are caught and wrapped below.
            var paramsWithExtraction = this.ExtractSelectionsIfNeeded(launcherParams).GetAwaiter().GetResult();

            // A single-sided request with no quick-compare action launches without a comparison
            // ID, and the caller gets an empty string.
            if (launcherParams.IsSingleSided && launcherParams.QuickCompareAction is null)
            {
                _uiLauncherService.Launch(paramsWithExtraction, SessionLaunchSource.Default);
                return string.Empty;
            }

            var comparisonId = ComparisonId.Create();

            // The ID is set on a copy made with "with", leaving launcherParams unchanged, and the
            // same value is returned.
            _uiLauncherService.Launch(paramsWithExtraction with { ComparisonId = comparisonId }, SessionLaunchSource.Default);

            return comparisonId.Value;
        }
        catch (Exception ex)
        {
            // Failures from extraction or launch are logged and rethrown as
            // InvalidOperationException, with the original kept as the inner exception.
            Log.Error($"Failed to get comparison ID: {ex.Message}", ex);
            throw new InvalidOperationException($"Failed to create comparison and retrieve ID: {ex.Message}", ex);
        }
    }

    private async Task<ComparisonPairLauncherParams> ExtractSelectionsIfNeeded(ComparisonPairLauncherParams launcherParams)
    {
        var hasOlderSelection = !string.IsNullOrEmpty(launcherParams.OlderSelectionJson);
        var hasNewerSelection = !string.IsNullOrEmpty(launcherParams.NewerSelectionJson);

        // With no selection JSON on either side, the params return as they are and the extraction
        // service is not called.
        if (!hasOlderSelection && !hasNewerSelection)
        {
            return launcherParams;
        }

        Log.Info("Pre-launch extraction: Selection metadata detected, extracting before UI launch");

        var olderPath = launcherParams.OlderResourceIdentifier;
        if (hasOlderSelection)
        {
            // Only a side carrying selection JSON is replaced by the extraction result; sides are
            // extracted one after another, older first.
            olderPath = (string)await _extractionService.ExtractSelectionIfNeeded(
                (FilePath)launcherParams.OlderResourceIdentifier,
                launcherParams.OlderSelectionJson,
                launcherParams.OlderPassword);
        }

        var newerPath = launcherParams.NewerResourceIdentifier;
        if (hasNewerSelection)
        {
            newerPath = (string)await _extractionService.ExtractSelectionIfNeeded(
                (FilePath)launcherParams.NewerResourceIdentifier,
                launcherParams.NewerSelectionJson,
                launcherParams.NewerPassword);
        }

        // Selection JSON is cleared on the copy, so the returned params carry the resolved paths
        // without selection metadata.
        return launcherParams with
        {
            OlderResourceIdentifier = olderPath,
            NewerResourceIdentifier = newerPath,
            OlderSelectionJson = null,
            NewerSelectionJson = null
        };
    }
}
