namespace Lornetec.Settings.Policy.Model;

/// <summary>
/// One policy in a generated template: its registry key, scope, category and SupportedOn
/// references, display keys and the value elements it writes.
/// </summary>
public sealed class ManagedPolicyModel
{
    public required string Name { get; init; }

    /// <summary>Registry key the policy's values live under, e.g. <c>Software\Policies\Lornetec\Compare</c>.</summary>
    public required string RegistryKey { get; init; }

    public PolicyClass Class { get; init; }

    /// <summary>Must name an entry in the definition's SupportedOn list.</summary>
    public string SupportedOnRef { get; init; } = string.Empty;

    /// <summary>Must name one of the definition's categories.</summary>
    public string CategoryRef { get; init; } = string.Empty;

    public string DisplayNameKey { get; init; } = string.Empty;

    public string ExplainTextKey { get; init; } = string.Empty;

    public string PresentationId { get; init; } = string.Empty;

    public IReadOnlyList<ManagedElementModel> Elements { get; init; } = [];
}
