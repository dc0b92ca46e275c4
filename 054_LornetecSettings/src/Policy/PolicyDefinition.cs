using Lornetec.Settings.Policy.Model;
using System.Resources;

namespace Lornetec.Settings.Policy;

/// <summary>
/// Input to collection: category and SupportedOn names must cover every reference made by a policy.
/// </summary>
public sealed class PolicyDefinition
{
    /// <summary>
    /// XML target namespace for the ADMX (e.g.
    /// <c>http://schemas.microsoft.com/GroupPolicy/2006/07/PolicyDefinitions</c>
    /// for Windows built-ins, or a vendor URI).
    /// </summary>
    public required string TargetNamespace { get; init; }

    /// <summary>XML default prefix for the <see cref="TargetNamespace"/>.</summary>
    public required string TargetPrefix { get; init; }

    /// <summary>
    /// Stem used in generated artifact names: <c>{Base}.admx</c>,
    /// <c>{Base}.adml</c>, <c>{Base}.json</c>.
    /// </summary>
    public string? OutputBaseName { get; init; }

    /// <summary>
    /// Optional; nothing in the collector reads it.
    /// </summary>
    public ResourceManager? ResourceManager { get; init; }

    /// <summary>
    /// Category names are matched ordinally against each policy's CategoryRef; a single entry lets
    /// policies omit Category.
    /// </summary>
    public List<PolicyCategory> Categories { get; init; } = [];

    public List<PolicySupportedOn> SupportedOn { get; init; } = [];

    /// <summary>
    /// Each entry's public static fields are scanned for ManagedPolicyAttribute.
    /// </summary>
    public List<PolicyRegistryType> RegistryTypes { get; init; } = [];

    public List<PolicyUsingRef> UsingNamespaces { get; init; } = [];

    /// <summary>
    /// Policy group to include. When set, policies whose
    /// <see cref="ManagedPolicyAttribute.Groups"/> are null or do not contain
    /// this value are filtered out.
    /// </summary>
    public string? GroupFilter { get; init; }

    /// <summary>
    /// Policies declared in code (not reflected from <see cref="RegistryTypes"/>).
    /// </summary>
    public List<ManagedPolicyModel> ExplicitPolicies { get; init; } = [];
}
