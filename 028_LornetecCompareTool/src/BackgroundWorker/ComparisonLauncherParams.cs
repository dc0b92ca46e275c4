/*
 * Bundles the inputs for launching a comparison: resource identifiers, a quick-compare action and
 * a flag to hide changes. The two shorter constructors wrap one identifier or any sequence into an
 * immutable list and build the action from an optional descriptor string, leaving HideChanges
 * false. Init-only properties keep values fixed after construction, and Deconstruct unpacks all
 * three at once.
 */
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.BackgroundWorker;

public record ComparisonLauncherParams
{
    public ComparisonLauncherParams(
        ImmutableList<string> ResourceIdentifiers,
        SettingsUi.QuickCompareSettings.CompareAction QuickCompareAction,
        bool HideChanges = false)
    {
        this.ResourceIdentifiers = ResourceIdentifiers;
        this.QuickCompareAction = QuickCompareAction;
        this.HideChanges = HideChanges;
    }

    public ComparisonLauncherParams(string resourceIdentifier, string? descriptor = null)
        : this(new[] { resourceIdentifier }.AsImmutableList(), SettingsUi.QuickCompareSettings.CompareAction.FromDescriptorString(descriptor))
    {
    }

    public ComparisonLauncherParams(IEnumerable<string> resourceIdentifiers, string? descriptor = null)
        : this(resourceIdentifiers.AsImmutableList(), SettingsUi.QuickCompareSettings.CompareAction.FromDescriptorString(descriptor))
    {
    }

    public ImmutableList<string> ResourceIdentifiers { get; init; }

    public SettingsUi.QuickCompareSettings.CompareAction QuickCompareAction { get; init; }

    public bool HideChanges { get; init; }

    /// <summary>
    /// Renders the record as JSON through the ToJson extension instead of the record's default
    /// member listing.
    /// </summary>
    public override string ToString() => this.ToJson();

    public void Deconstruct(
        out ImmutableList<string> ResourceIdentifiers,
        out SettingsUi.QuickCompareSettings.CompareAction QuickCompareAction,
        out bool HideChanges)
    {
        ResourceIdentifiers = this.ResourceIdentifiers;
        QuickCompareAction = this.QuickCompareAction;
        HideChanges = this.HideChanges;
    }
}
