/*
 * Abstract base for a keyed boolean setting whose value, default and read-only flag come from
 * subclasses.
 */
namespace Lornetec.Settings;

/// <summary>Product-level boolean setting.</summary>
public abstract class BooleanSetting
{
    public abstract bool Value { get; set; }
    public abstract bool DefaultValue { get; }

    public virtual TierScope TierScope => TierScope.UserOnly;

    public abstract bool IsReadOnly { get; }

    /// <summary>
    /// Editing needs both a writable setting and a scope of UserOnly or Standard.
    /// </summary>
    public bool IsUserEditable => !this.IsReadOnly && this.TierScope.IsUserWritable();

    public abstract string Key { get; }
}
