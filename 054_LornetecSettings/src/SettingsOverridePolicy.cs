namespace Lornetec.Settings;

/// <summary>
/// Per-product policy passed into <see cref="SettingsOverrideProvider.Load"/>. Carries the
/// product's ignore-list (drop silently) and force-off list.
/// Empty for products that need neither.
/// </summary>
public sealed class SettingsOverridePolicy
{
    /// <summary>
    /// Shared instance with both lists empty; Load falls back to it when no policy is passed.
    /// </summary>
    public static readonly SettingsOverridePolicy Empty = new();

    /// <summary>
    /// (settingNamespace, keyName) pairs the product knows are legacy/vestigial.
    /// Each is dropped from the override bag at parse time, so
    /// <see cref="SettingsOverrideProvider.ReportUnusedOverrides"/> stays silent on them too.
    /// Compared case-insensitively, same as settings.
    /// </summary>
    public IReadOnlyCollection<(string NamespaceName, string Key)> Ignored { get; init; } =
        Array.Empty<(string, string)>();

    /// <summary>
    /// (settingNamespace, keyName) pairs set to <c>false</c> in override mode when the
    /// loaded file carries no value for them.
    /// </summary>
    public IReadOnlyCollection<(string NamespaceName, string Key)> ForceOff { get; init; } =
        Array.Empty<(string, string)>();
}
