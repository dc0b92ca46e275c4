namespace Lornetec.Settings;

/// <summary>
/// A public static setting binding on a settings class, read by name through reflection.
/// </summary>
public interface ISettingsBinding
{
    bool IsReadOnly { get; }

    string Key { get; }
}
