using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// The NetDocuments configuration; all fields are managed policies. ENABLED is the master
    /// policy for the whole integration. Sweeper OWNS this namespace.
    /// </summary>
    internal static class SweeperNetDocsSettings
    {
        /// <summary>The native settings registry namespace for these values (::ZaldeRex\NetDocuments).</summary>
        internal static SettingsNamespace Namespace => Registry;

        /// <summary>
        /// Unlike the other integration switches, Enabled here uses the machine-default scope, so
        /// the master policy is device-wide rather than tied to the product tier.
        /// </summary>
        private static readonly SettingsNamespace Registry = new("Clean\\NetDocuments");

        /// <summary>
        /// The master policy for Save-to-NetDocuments. Device-wide. Default false = not offered.
        /// </summary>
        [ManagedPolicy(PolicyName = "NetDocumentsEnabled", DisplayNameKey = "ZaldeRex_NetDocuments_Enabled", ExplainTextKey = "ZaldeRex_NetDocuments_Enabled_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting Enabled = Registry.Bool(
            "Enabled",
            defaultValue: false,
            tierScope: TierScope.AdminManaged);

        /// <summary>
        /// Whether a NetDocuments push should create a check-in record rather than saving directly.
        /// Default true.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_NetDocuments_CheckInEnabled", ExplainTextKey = "ZaldeRex_NetDocuments_CheckInEnabled_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting CheckInEnabled = Registry.Bool(
            "CheckInEnabled",
            defaultValue: true,
            tierScope: TierScope.Standard);
    }
}
