using Lornetec.Settings;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>
/// Telemetry settings, read from the <c>Bind\Telemetry</c> namespace. <c>Acknowledged</c> reads
/// <c>false</c> until the first-run consent prompt is answered.
/// </summary>
/// <param name="Usage">
/// <see cref="SettingsNamespace.Bool(string, bool, TierScope, bool)"/> (default <see langword="true" />; tier
/// <see cref="TierScope.Global" />): Whether usage telemetry is sent.
/// </param>
/// <param name="ErrorReports">
/// <see cref="SettingsNamespace.Bool(string, bool, TierScope, bool)"/> (default <see langword="true" />; tier
/// <see cref="TierScope.Global" />): Whether crash and error reports are sent.
/// </param>
/// <param name="Acknowledged">
/// <see cref="SettingsNamespace.Bool(string, bool, TierScope, bool)"/> (default <see langword="false" />; tier
/// <see cref="TierScope.Global" />): The first-run consent prompt was answered.
/// </param>
public sealed record BindTelemetrySettings(
    BooleanSetting Usage,
    BooleanSetting ErrorReports,
    BooleanSetting Acknowledged)
{
    /// <summary>The <c>Bind\Telemetry</c> settings namespace.</summary>
    public const string Namespace = "Bind\\Telemetry";

    /// <summary>Builds a filled <see cref="BindTelemetrySettings"/> from a <see cref="SettingsNamespace"/>.</summary>
    public static BindTelemetrySettings From(SettingsNamespace settings)
    {
        // The keys come from nameof, so renaming a property changes the stored key. Usage and
        // ErrorReports read true until something is stored. Acknowledged stays false until the
        // consent prompt writes it, which keeps the prompt pending on first run.
        return new BindTelemetrySettings(
            settings.Bool(nameof(Usage), true, TierScope.Global),
            settings.Bool(nameof(ErrorReports), true, TierScope.Global),
            settings.Bool(nameof(Acknowledged), false, TierScope.Global));
    }

    /// <inheritdoc cref="From(SettingsNamespace)" />
    public static BindTelemetrySettings From(InMemorySettingsBackend backend)
    {
        // Reads through the same Namespace constant that callers use for writing, so the two
        // cannot drift apart.
        return From(backend.Namespace(Namespace));
    }

    /// <summary>The telemetry settings registry — <see cref="BindTelemetryRegistry.Live" />.</summary>
    public static BindTelemetrySettings Registry()
    {
        return BindTelemetryRegistry.Live;
    }
}
