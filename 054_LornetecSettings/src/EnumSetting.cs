using System.Globalization;

namespace Lornetec.Settings;

/// <summary>
/// Non-generic surface for use at the runtime boundary (registry read/persist,
/// JSON round-trip, diagnostics). The generic descendant adds a typed view.
/// </summary>
public abstract class EnumSetting
{
    public abstract Type EnumType { get; }

    public abstract string DefaultValueName { get; }

    public abstract string Key { get; }

    public abstract bool IsReadOnly { get; }

    public virtual TierScope TierScope => TierScope.UserOnly;

    /// <summary>
    /// Same editability rule as the typed setting bases, so boundary code can check it without
    /// knowing TEnum.
    /// </summary>
    public bool IsUserEditable => !this.IsReadOnly && this.TierScope.IsUserWritable();

    public abstract bool HasExplicitValue { get; }
}

/// <summary>
/// Setting bound to an enum type. <see cref="DefaultValueName"/> is the
/// invariant-culture name of <see cref="DefaultValue"/>.
/// </summary>
public abstract class EnumSetting<TEnum> : EnumSetting
    where TEnum : struct, IConvertible
{
    public abstract TEnum Value { get; set; }

    public abstract TEnum DefaultValue { get; }

    /// <summary>
    /// The generic constraint admits any IConvertible struct such as int, so the enum check is made
    /// once per closed type when it is first used.
    /// </summary>
    static EnumSetting() =>
        Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(
            typeof(TEnum).IsSubclassOf(typeof(Enum)),
            "EnumSetting<TEnum> cannot be instantiated with a non-enum type."
        );

    /// <summary>
    /// Invariant culture keeps the name stable across machine locales, so it round-trips through
    /// the registry and JSON unchanged.
    /// </summary>
    public override string DefaultValueName =>
        this.DefaultValue.ToString(CultureInfo.InvariantCulture);

    protected EnumSetting() { }
}
