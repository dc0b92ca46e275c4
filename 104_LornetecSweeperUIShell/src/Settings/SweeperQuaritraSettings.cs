using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// The Quaritra settings: the enterprise integration target, with its own enable flag
    /// (separate from SharePoint Enabled). Default OFF.
    /// </summary>
    internal static class SweeperQuaritraSettings
    {
        /// <summary>The native settings registry namespace for these values (::ZaldeRex\Quaritra).</summary>
        internal static SettingsNamespace Namespace => Registry;

        /// <summary>
        /// Kept apart from SharePoint so each provider can be enabled on its own.
        /// </summary>
        private static readonly SettingsNamespace Registry = new("Clean\\Quaritra");

        /// <summary>
        /// The Quaritra provider master switch.
        /// </summary>
        [ManagedPolicy(PolicyName = "QuaritraEnabled", DisplayNameKey = "ZaldeRex_Quaritra_Enabled", ExplainTextKey = "ZaldeRex_Quaritra_Enabled_Explain", SupportedOn = "ZaldeRex_26_9_2")]
        public static readonly BooleanSetting Enabled = Registry.Bool(
            "Enabled",
            defaultValue: false,
            tierScope: TierScope.Standard);

        /// <summary>
        /// The Quaritra tenants array (JSON), each entry {code, name}. A wide value
        /// (4096 cap).
        /// </summary>
        [ManagedPolicy(PolicyName = "QuaritraTenants", DisplayNameKey = "ZaldeRex_Quaritra_Tenants", ExplainTextKey = "ZaldeRex_Quaritra_Tenants_Explain", PresentationLabelKey = "ZaldeRex_Quaritra_Tenants_Label", MaxLength = 4096, SupportedOn = "ZaldeRex_26_9_2")]
        public static readonly StringSetting TenantsJson = Registry.LoadString(
            "TenantsJson",
            defaultValue: "[]",
            tierScope: TierScope.Standard);
    }
}
