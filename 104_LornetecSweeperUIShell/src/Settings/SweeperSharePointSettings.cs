using Lornetec.Settings;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// The SharePoint settings facet of the settings storage.
    /// </summary>
    internal static class SweeperSharePointSettings
    {
        /// <summary>The native settings registry namespace for these values (::ZaldeRex\SharePoint).</summary>
        internal static SettingsNamespace Namespace => Registry;

        /// <summary>
        /// This class carries no ManagedPolicy attribute, so its switch is not offered as a managed
        /// policy, although the exporter still includes it.
        /// </summary>
        private static readonly SettingsNamespace Registry = new("Clean\\SharePoint");

        /// <summary>
        /// The SharePoint provider master switch. Default off.
        /// </summary>
        public static readonly BooleanSetting Enabled = Registry.Bool(
            "Enabled",
            defaultValue: false,
            tierScope: TierScope.Standard);
    }
}
