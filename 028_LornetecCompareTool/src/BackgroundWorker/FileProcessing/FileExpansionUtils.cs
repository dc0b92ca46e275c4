using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.CompareTool.BackgroundWorker.FileProcessing;

public static class FileExpansionUtils
{
    /// <summary>
    /// Expands a single resource ID into the resource paths of its input files.
    /// Depending on the user's configuration either the latest pair or all versions are requested.
    /// </summary>
    public static ImmutableList<string> ExpandIfNeeded(
        string singleId,
        IDesktopSettingsProvider desktopSettingsProvider,
        IVersionedInputHandler versionedInputHandler)
    {
        CompareVersionsMode mode = desktopSettingsProvider.IsLoadLatestDmsPairEnabled
            ? CompareVersionsMode.Pair
            : CompareVersionsMode.All;

        // Blocks on the asynchronous lookup so the caller stays synchronous; sign-in prompts are
        // allowed while it runs.
        VersionedInputResult result = DmsSignInScope
            .RunAllowingSignIn(() => versionedInputHandler.GetInputFiles(singleId, mode))
            .GetAwaiter().GetResult();

        // Only resource paths are kept; RequiresVersionSelection and RawVersions are dropped.
        return result.Files.Select(f => f.ResourcePath).AsImmutableList();
    }

    /// <summary>
    /// Restricts the selected action to opening the document alone in the desktop when many files have been provided,
    /// by default we don't want the many extra files to attempt to do comparison.
    /// </summary>
    public static CompareAction PairOnlyAutoRun(
        CompareAction requestedAction,
        IEnumerable<string> resourceIdentifiers)
    {
        // With two or fewer non-empty identifiers the requested action stands; for example three
        // files always drop it to null.
        if (ManyFileLauncherParams.CountNonEmpty(resourceIdentifiers) <= 2)
        {
            return requestedAction;
        }
        else
        {
            // When many files are opened at once, the user's new behavior is to simply open the document in the desktop,
            // since comparison is generally not expected to be run automatically from multi-selection. Users can still
            // choose to run comparison manually.
            return null;
        }
    }
}
