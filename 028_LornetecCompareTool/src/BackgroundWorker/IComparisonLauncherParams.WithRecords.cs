/*
 * Declares the shapes of launcher parameters. An interface exposes only the HideChanges flag. One
 * record carries a list of resource identifiers with a required compare action. The other carries
 * an optional older and newer identifier pair with an optional action.
 */
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.BackgroundWorker;

public interface IComparisonLauncherParams
{
    bool HideChanges { get; }
}


public record ManyFileLauncherParams(
    ImmutableList<string> ResourceIdentifiers,
    CompareAction         QuickCompareAction,
    bool                  HideChanges          = false)
    : IComparisonLauncherParams
{
    /// <summary>
    /// Renders the record through the ToJson extension instead of the default record text, so logs
    /// show its contents as JSON.
    /// </summary>
    public override string ToString() => this.ToJson();
}

public record ComparisonPairLauncherParams(
    string? OlderResourceIdentifier,
    string? NewerResourceIdentifier,
    CompareAction? QuickCompareAction = null,
    bool HideChanges = false)
    : IComparisonLauncherParams;
