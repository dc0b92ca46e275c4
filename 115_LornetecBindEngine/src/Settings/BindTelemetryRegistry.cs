/*
 * Exposes three telemetry switches as machine boolean policies, each aliasing a setting from a
 * single BindTelemetrySettings object bound to the Bind\Telemetry key. The internal Live object
 * and the public fields are the same settings, so reading either gives the same value.
 */
using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>
/// Telemetry switches: usage statistics, error reports and their acknowledgement.
/// </summary>
public static class BindTelemetryRegistry
{
    /// <summary>
    /// Declared before the policy fields because static initializers run in textual order; placed
    /// below them, reading Usage from a null Live would fail type initialization.
    /// </summary>
    internal static readonly BindTelemetrySettings Live =
        BindTelemetrySettings.From(new SettingsNamespace(@"Bind\Telemetry"));

    /// <summary>
    /// Like the other two switches, this is a boolean with no presentation label.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "TelemetryUsage",
        ExplainTextKey = "TelemetryUsage_Explain",
        PolicyName = "TelemetryUsage")]
    public static readonly BooleanSetting Usage = Live.Usage;

    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "TelemetryErrorReports",
        ExplainTextKey = "TelemetryErrorReports_Explain",
        PolicyName = "TelemetryErrorReports")]
    public static readonly BooleanSetting ErrorReports = Live.ErrorReports;

    /// <summary>
    /// Taken from the same Live object as Usage and ErrorReports rather than loaded separately.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "TelemetryAcknowledged",
        ExplainTextKey = "TelemetryAcknowledged_Explain",
        PolicyName = "TelemetryAcknowledged")]
    public static readonly BooleanSetting Acknowledged = Live.Acknowledged;
}
