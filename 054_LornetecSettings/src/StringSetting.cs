/*
 * Abstract base for a keyed string setting whose value and default may be null, supplied by
 * subclasses.
 */
namespace Lornetec.Settings;

/// <summary>
/// Product-level string setting.
/// </summary>
public abstract class StringSetting
{
    public abstract string? Value { get; set; }
    public abstract string? DefaultValue { get; }

    public virtual TierScope TierScope => TierScope.UserOnly;

    public abstract bool IsReadOnly { get; }

    /// <summary>
    /// False when read-only, or when the scope is neither UserOnly nor Standard.
    /// </summary>
    public bool IsUserEditable => !this.IsReadOnly && this.TierScope.IsUserWritable();

    public abstract string Key { get; }

    public abstract bool HasExplicitValue { get; }
}
