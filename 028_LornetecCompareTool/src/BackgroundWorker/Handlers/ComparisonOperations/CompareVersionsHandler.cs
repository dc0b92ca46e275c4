/*
 * Turns compare-with-versions requests into UI launches. Each resource identifier is resolved
 * through the versioned input handler inside a DMS scope that allows sign-in, and the result
 * decides whether the UI opens on concrete files or on a version picker. The single-resource
 * Handle passes prefetched raw versions to the picker. The bulk Handle flattens all resources into
 * one (original, modified) pair list and keeps going when a resource fails. Both paths end in one
 * launcher call with SessionLaunchSource.Default.
 */
using log4net;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.FileProcessing;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.ComparisonOperations;

public class CompareVersionsHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CompareVersionsHandler));

    private readonly IVersionedInputHandler _versionedInputHandler;
    private readonly IMainUiLauncher _uiLauncherService;

    public CompareVersionsHandler(IVersionedInputHandler versionedInputHandler, IMainUiLauncher uiLauncherService)
    {
        _versionedInputHandler = versionedInputHandler;
        _uiLauncherService = uiLauncherService;
    }

    /// <summary>
    /// When version selection is required, the UI gets the original identifier, no quick-compare
    /// action and the raw versions to choose from. Otherwise it gets the resolved file paths and
    /// the request's Run action, with no picker. runImmediately is false on both branches.
    /// </summary>
    public void Handle(CompareVersions compareVersions)
    {
        var versionedInput = RequestVersionedInput(compareVersions.ResourceIdentifier, compareVersions.Mode);

        var incomingIdentifiers = versionedInput.RequiresVersionSelection
            ? new[] { compareVersions.ResourceIdentifier }
            : versionedInput.Files.Select(f => f.ResourcePath);
        var quickCompareAction = versionedInput.RequiresVersionSelection ? null : compareVersions.Run;
        var runImmediately = false;
        var showVersionSelectionUi = versionedInput.RequiresVersionSelection;
        var versionSelectionCandidates = versionedInput.RequiresVersionSelection
            ? versionedInput.RawVersions
            : null;

        var comparisonLauncherParams = ManyFileLauncherParams.Create(incomingIdentifiers, quickCompareAction, runImmediately, showVersionSelectionUi, prefetchedVersions: versionSelectionCandidates);
        _uiLauncherService.Launch(comparisonLauncherParams, SessionLaunchSource.Default);
    }

    public void Handle(CompareVersionsMany compareVersionsMany)
    {
        var identifiers = new List<string>();

        // Distinct drops repeated identifiers, so each resource is resolved once. Each branch
        // below, including the catch, appends two entries, so the flat list reads as (original,
        // modified) pairs. For A needing selection, B resolving to b1 and b2, and C resolving to
        // one file c1, the list is [A, null, b1, b2, c1, null].
        foreach (var resourceIdentifier in compareVersionsMany.ResourceIdentifiers.Distinct())
        {
            try
            {
                var versionedInput = RequestVersionedInput(resourceIdentifier, compareVersionsMany.Mode);

                if (versionedInput.RequiresVersionSelection)
                {
                    // Emit placeholder pair (original + null modified) for version selection
                    identifiers.Add(resourceIdentifier);
                    identifiers.Add(null!);
                }
                else if (versionedInput.Files.Count >= 2)
                {
                    // Successfully resolved to a pair
                    identifiers.Add(versionedInput.Files[0].ResourcePath);
                    identifiers.Add(versionedInput.Files[1].ResourcePath);
                }
                else
                {
                    // Fallback: single file or no versions found — pass through as-is
                    identifiers.Add(versionedInput.Files.Count == 1 ? versionedInput.Files[0].ResourcePath : resourceIdentifier);
                    identifiers.Add(null!);
                }
            }
            catch (Exception ex)
            {
                // A failure for one resource is logged, and that resource falls back to
                // (identifier, null), so the remaining resources are still resolved and launched.
                Log.Warn($"Could not resolve versions for '{LinkRedaction.ForLog(resourceIdentifier)}' during bulk compare-with-latest", ex);
                identifiers.Add(resourceIdentifier);
                identifiers.Add(null!);
            }
        }

        var comparisonLauncherParams = new ManyFileLauncherParams(
            identifiers.AsImmutableList(),
            compareVersionsMany.Run,
            false,
            false,
            true);

        _uiLauncherService.Launch(comparisonLauncherParams, SessionLaunchSource.Default);
    }

    /// <summary>
    /// Resolves the versioned input, allowing the document management system to prompt for sign-in.
    /// </summary>
    private VersionedInputResult RequestVersionedInput(string resourceIdentifier, CompareVersionsMode mode)
    {
        // Blocks the calling thread until the async lookup finishes, so both Handle methods stay
        // synchronous; any exception from the lookup surfaces here.
        return Dms.DmsSignInScope
            .RunAllowingSignIn(() => _versionedInputHandler.GetInputFiles(resourceIdentifier, mode))
            .GetAwaiter().GetResult();
    }
}
