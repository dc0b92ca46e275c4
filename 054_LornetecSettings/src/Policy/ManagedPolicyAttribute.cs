using Lornetec.Settings.Policy.Model;

namespace Lornetec.Settings.Policy;

/// <summary>
/// Marks a public static setting field for inclusion in the generated policy template; fields
/// without it are skipped during collection.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ManagedPolicyAttribute : Attribute
{
    /// <summary>
    /// Required, and rejected at collection time if empty.
    /// </summary>
    public required string DisplayNameKey { get; set; }

    public required string ExplainTextKey { get; set; }

    /// <summary>
    /// Required for every non-boolean policy; validation throws when it is null or empty.
    /// </summary>
    public string? PresentationLabelKey { get; set; }

    /// <summary>
    /// Must name an entry in the definition's SupportedOn list, or collection throws.
    /// </summary>
    public required string SupportedOn { get; set; }

    /// <summary>
    /// May be omitted only when the definition declares exactly one category, which is then used.
    /// </summary>
    public string? Category { get; set; }

    /// <summary>
    /// Optional per-member display keys.
    /// </summary>
    public string[]? EnumItemKeys { get; set; }

    /// <summary>
    /// String policies only: render these choices as a dropdown instead of a
    /// free-text box.
    /// </summary>
    public string[]? TextChoices { get; set; }

    /// <summary>
    /// Optional default choice for <c>TextChoices</c> policies, used when the
    /// setting's code default is not one of the choices. Must be one of
    /// <c>TextChoices</c>; throws at policy-collection time otherwise.
    /// </summary>
    public string? DefaultChoice { get; set; }

    /// <summary>
    /// Whether this is a Machine or User policy.
    /// </summary>
    public PolicyClass PolicyClass { get; set; }

    /// <summary>
    /// Indicates this policy stores a large block of text. Sets the
    /// admin-template <c>&lt;text maxLength="1000000"&gt;</c> limit.
    /// Mutually exclusive with <see cref="MaxLength"/>.
    /// </summary>
    public bool IsLargeText { get; set; }

    /// <summary>
    /// Maximum permitted character length for a plain text policy (0 = none).
    /// Sets the admin-template <c>&lt;text maxLength=N /&gt;</c> cap. Mutually
    /// exclusive with <see cref="IsLargeText"/>; applies only to text policies.
    /// Validated at policy-collection time.
    /// </summary>
    public int MaxLength { get; set; }

    /// <summary>
    /// Override the policy name (defaults to the field name).
    /// </summary>
    public string? PolicyName { get; set; }

    /// <summary>
    /// Override the presentation element ID (defaults to PolicyName or
    /// field name).
    /// </summary>
    public string? PresentationId { get; set; }

    /// <summary>
    /// Policy groups this policy belongs to. When the definition sets a
    /// <see cref="PolicyDefinition.GroupFilter"/>, the policy is only included
    /// if its groups contain that filter.
    /// </summary>
    public string[]? Groups { get; set; }

    /// <summary>
    /// Override the registry value name (defaults to the setting's key).
    /// </summary>
    public string? ValueNameOverride { get; set; }

    /// <summary>
    /// Copied onto the generated element unchanged; defaults to true.
    /// </summary>
    public bool EnumRequired { get; set; } = true;

    /// <summary>
    /// Copied onto the generated element unchanged; defaults to true.
    /// </summary>
    public bool EnumNoSort { get; set; } = true;
}
