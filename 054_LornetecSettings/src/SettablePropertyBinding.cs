namespace Lornetec.Settings;

/// <summary>
/// A setting binding whose value can be read and written; RegistrySettingsHelper finds it by its
/// writable Value property.
/// </summary>
public abstract class SettablePropertyBinding<T> : ISettingsBinding
{
    public abstract T Value { get; set; }

    public abstract bool IsReadOnly { get; }

    public abstract string Key { get; }
}
