namespace Lornetec.Settings.Policy.Model;

/// <summary>
/// One value a policy writes: the registry value name, its type, and how it is presented.
/// </summary>
public sealed class ManagedElementModel
{
    public required string ElementId { get; init; }

    public required string ValueName { get; init; }

    public ManagedValueType Type { get; init; }

    /// <summary>Tier scope of the setting the value feeds; UserOnly is rejected at collection.</summary>
    public TierScope TierScope { get; init; }

    /// <summary>Label for the input; required for every type but Bool.</summary>
    public string? PresentationLabelKey { get; init; }

    /// <summary>Text length cap; null for none.</summary>
    public int? MaxLength { get; init; }

    public bool EnumRequired { get; init; } = true;

    public bool EnumNoSort { get; init; } = true;

    /// <summary>Display keys, one per entry of <see cref="EnumMemberNames"/>, in the same order.</summary>
    public string[]? EnumItemKeys { get; init; }

    /// <summary>Values written for each enum item.</summary>
    public string[]? EnumMemberNames { get; init; }

    /// <summary>Index into <see cref="EnumItemKeys"/> of the default item.</summary>
    public int DefaultEnumItem { get; init; }

    /// <summary>True when the dropdown also offers an unset state.</summary>
    public bool EnumAllowsUnset { get; init; }

    /// <summary>Code default of the setting; null for enums.</summary>
    public object? DefaultValue { get; init; }
}
