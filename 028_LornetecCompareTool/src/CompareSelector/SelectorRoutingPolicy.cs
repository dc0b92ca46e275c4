using Lornetec.CompareTool.BackgroundWorker;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Decides how an incoming launch is routed, from the shape of the parameters it carries.
/// </summary>
public static class SelectorRoutingPolicy
{
    /// <summary>
    /// Arms are tried in order: a quick-compare action takes precedence over every parameter shape
    /// below it.
    /// </summary>
    public static SendDisposition Classify(IComparisonLauncherParams? parameters) => parameters switch
    {
        // Nothing to send: the window is only focused.
        null => SendDisposition.FocusOnly,

        // A quick-compare action is run straight away.
        not null when parameters.QuickCompareAction is not null =>
            SendDisposition.AutoRun,

        // Both sides decided; always a new window.
        ComparisonPairLauncherParams pair when pair.HasBothSides =>
            SendDisposition.NewSurface,

        // Exactly one side decided: merged into this window unless a new one was requested.
        ComparisonPairLauncherParams pair when pair.IsSingleSided =>
            pair.Target == SelectorTarget.New
                ? SendDisposition.NewSurface
                : SendDisposition.MergeSideKnown,

        // A version-choice prompt always gets its own window.
        ManyFileLauncherParams files when files.PromptVersionSelection =>
            SendDisposition.NewSurface,

        // Fewer than two files: they are simply added.
        ManyFileLauncherParams files when files.NonEmptyCount < 2 =>
            SendDisposition.MergeSideless,

        // Anything else opens a new window.
        _ => SendDisposition.NewSurface
    };
}
