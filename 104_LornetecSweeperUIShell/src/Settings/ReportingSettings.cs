using Lornetec.Licensing;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Settings;
using Lornetec.Settings.Policy;
using Lornetec.Sweeper.Types.Settings;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// Reporting preferences. Telemetry/error reporting are app-level
    /// (never per-profile), so these carry no ProfileOverride.
    /// </summary>
    internal static class ReportingSettings
    {
        /// <summary>The native settings registry namespace for these values (::ZaldeRex).</summary>
        internal static SettingsNamespace Namespace => Registry;

        /// <summary>
        /// The path string must stay equal to the "Clean\\Reporting" entry in
        /// CleanShellSettingsExporter.Namespaces, or the support export files these values under a
        /// different bucket.
        /// </summary>
        private static readonly SettingsNamespace Registry = new("Clean\\Reporting");

        /// <summary>
        /// Both reporting switches default to on when no value or policy is present, and are scoped
        /// to the product tier.
        /// </summary>
        [ManagedPolicy(
            DisplayNameKey = "ZaldeRex_SendStatistics",
            ExplainTextKey = "ZaldeRex_SendStatistics_Explain",
            SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting SendStatistics =
            Registry.Bool(
                "SendStatistics",
                defaultValue: true,
                tierScope: TierScope.Standard);

        /// <summary>
        /// Kept separate from SendStatistics so error reports can be turned off while usage
        /// statistics stay on, or the reverse.
        /// </summary>
        [ManagedPolicy(
            DisplayNameKey = "ZaldeRex_SendErrorReports",
            ExplainTextKey = "ZaldeRex_SendErrorReports_Explain",
            SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting SendErrorReports =
            Registry.Bool(
                "SendErrorReports",
                defaultValue: true,
                tierScope: TierScope.Standard);

        /// <summary>
        /// Whether the user has explicitly acknowledged the telemetry disclosure.
        /// Default false on a fresh install.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_TelemetryAcknowledge", ExplainTextKey = "ZaldeRex_TelemetryAcknowledge_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting TelemetryAcknowledge =
            Registry.Bool(
                "TelemetryAcknowledge",
                defaultValue: false,
                tierScope: TierScope.Standard);

        /// <summary>
        /// Admin-managed Organisation identifier stamped onto each posted custom
        /// report record. Global per device.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_OrganizationIdentifier", ExplainTextKey = "ZaldeRex_OrganizationIdentifier_Explain", PresentationLabelKey = "ZaldeRex_OrganizationIdentifier_Label", SupportedOn = "ZaldeRex_26_06_100")]
        public static readonly StringSetting OrganizationIdentifier = Registry.LoadString("OrganizationIdentifier", "", tierScope: TierScope.AdminManaged);
    }
}
