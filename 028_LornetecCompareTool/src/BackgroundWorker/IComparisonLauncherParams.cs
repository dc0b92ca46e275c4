/*
 * Defines what a comparison launcher reads: an optional quick-compare action, the hide-changes
 * flag and a string for logging.
 */
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.BackgroundWorker
{
    public interface IComparisonLauncherParams
    {
        CompareAction? QuickCompareAction { get; }
        bool HideChanges { get; }
        string ForLog();
    }
}
