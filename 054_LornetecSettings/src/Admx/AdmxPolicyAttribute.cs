namespace Lornetec.Settings.Admx;

/// <summary>
/// Marks a setting static field and provides data for generating ADMX group policy.
/// Only process if <see cref="SettingsType"/> is <see cref="SettingsType.COMPUTER_POLICY"/> or <see cref="SettingsType.USER_POLICY"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class AdmxPolicyAttribute : Attribute
{
    /// <summary>
    /// Localization key for the policy's display title.
    /// </summary>
    public required string DisplayNameKey { get; set; }

    /// <summary>
    /// Localization key for the policy's explanation text.
    /// </summary>
    public required string ExplainTextKey { get; set; }

    /// <summary>
    /// Optional localization key for a presentation element label.
    /// </summary>
    public string? PresentationLabelKey { get; set; }

    /// <summary>
    /// Support string required by ADMX (e.g. "$(string.AppminSupportedOn)" or "$(string.Windows7)").
    /// </summary>
    public required string SupportedOn { get; set; }

    /// <summary>
    /// Optional policy category name.
    /// </summary>
    public string? Category { get; set; }

    /// <summary>
    /// Ordered enum item keys for ADMX dropdown entries.
    /// </summary>
    public string[]? EnumItemKeys { get; set; }

    /// <summary>
    /// Privilege level required to apply the policy.
    /// Defaults to <see cref="AdmxPolicyClass.User"/> if not specified.
    /// </summary>
    public AdmxPolicyClass PolicyClass { get; set; } = AdmxPolicyClass.User;

    /// <summary>
    /// Whether the presentation element should use large text styling.
    /// </summary>
    public bool IsLargeText { get; set; } = false;

    /// <summary>
    /// Optional policy XML name override.
    /// </summary>
    public string? PolicyName { get; set; }

    /// <summary>
    /// Optional presentation element identifier override.
    /// </summary>
    public string? PresentationId { get; set; }

    /// <summary>
    /// Optional default enum item index.
    /// </summary>
    public int DefaultEnumItem { get; set; } = 0;
}

/// <summary>Privilege level required to apply the policy.</summary>
public enum AdmxPolicyClass
{
    /// <summary>
    /// Both is the zero value, so default(AdmxPolicyClass) and an unset field mean Both, not User.
    /// That is why AdmxPolicyAttribute.PolicyClass sets User in its initializer. Reordering these
    /// members shifts their numeric values and changes what any stored or cast integers mean.
    /// </summary>
    Both,    // User and Computer
    User,
    /// <summary>
    /// User and Machine mirror the two policy scopes in SettingsType, USER_POLICY and
    /// COMPUTER_POLICY. Both covers a setting offered under either hive.
    /// </summary>
    Machine,
}
