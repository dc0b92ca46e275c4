/*
 * Abstract base for a keyed integer setting; subclasses supply the value, the default and the
 * read-only flag.
 */
namespace Lornetec.Settings;

/// <summary>Product-level integer setting.</summary>
public abstract class IntegerSetting
{
    public abstract int Value { get; set; }
    public abstract int DefaultValue { get; }

    /// <summary>
    /// Subclasses may override this; only UserOnly and Standard allow user edits.
    /// </summary>
    public virtual TierScope TierScope => TierScope.UserOnly;

    public abstract bool IsReadOnly { get; }

    public bool IsUserEditable => !this.IsReadOnly && this.TierScope.IsUserWritable();

    public abstract string Key { get; }
}
