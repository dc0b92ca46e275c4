using Lornetec.Settings;
using Lornetec.Sweeper.UI.Shell.Licensing;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// The shell's own state values: the activated product key and the onboarding flags under
    /// Clean\Activation, and the internal-features switch under Clean\Internal.
    /// </summary>
    internal static class SweeperSettingsRegistry
    {
        /// <summary>
        /// The product the licence server names for Clean; the activator keeps the trial under
        /// this product id.
        /// </summary>
        private const string TrialProductId = "lornetec-clean";

        /// <summary>Shares the "Clean\\Activation" path with SweeperActivationSettings.</summary>
        internal static readonly SettingsNamespace ActivationNamespace = new("Clean\\Activation");

        internal static readonly SettingsNamespace InternalNamespace = new("Clean\\Internal");

        /// <summary>The key that was last activated; empty when none was.</summary>
        public static readonly StringSetting ActivatedProductKey =
            ActivationNamespace.LoadString("ActivatedProductKey", "");

        /// <summary>Set once the person accepts the terms during onboarding; never cleared.</summary>
        public static readonly BooleanSetting WereTermsAndConditionsAccepted =
            ActivationNamespace.Bool("WereTermsAndConditionsAccepted", false);

        /// <summary>The telemetry disclosure acknowledgement, kept with the reporting settings.</summary>
        public static BooleanSetting TelemetryAcknowledge => ReportingSettings.TelemetryAcknowledge;

        /// <summary>Shows the internal tab; written by the experimental settings section.</summary>
        public static readonly BooleanSetting InternalFeaturesEnabled =
            InternalNamespace.Bool("InternalFeaturesEnabled", false);

        /// <summary>
        /// True once a trial was started on this machine: the activator records the trial's
        /// expiry under the product id and never clears it.
        /// </summary>
        public static bool HasTrialBeenUsed =>
            !string.IsNullOrEmpty(new CleanLicenseActivationSettings().GetTrialSettingForProductId(TrialProductId));
    }
}
