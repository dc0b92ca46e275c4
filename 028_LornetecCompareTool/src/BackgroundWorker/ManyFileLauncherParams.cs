/*
 * Immutable carrier for launch input: the file paths (any entry may be null), an optional
 * CompareAction and a delay flag. HasEnoughInputPaths hands the path check to ArgsValidityChecker
 * each time it is read.
 */
using System.Collections.Generic;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.BackgroundWorker;

public class ManyFileLauncherParams
{
    public ManyFileLauncherParams(IEnumerable<string> filePaths, CompareAction? compareAction, bool settingsDelayCompare = false)
    {
        FilePaths = filePaths;
        CompareAction = compareAction;
        SettingsDelayCompare = settingsDelayCompare;
    }

    public IEnumerable<string> FilePaths { get; }

    public bool HasEnoughInputPaths => ArgsValidityChecker.HasEnoughInputPaths(FilePaths);

    public CompareAction? CompareAction { get; }

    public bool SettingsDelayCompare { get; }
}
