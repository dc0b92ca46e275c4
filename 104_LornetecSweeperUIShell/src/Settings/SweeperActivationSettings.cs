using Lornetec.Settings;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// The activation values under "Clean\\Activation"; the settings exporter merges them with the
    /// ones SweeperSettingsRegistry keeps on the same path.
    /// </summary>
    internal static class SweeperActivationSettings
    {
        /// <summary>The native settings registry namespace for these values (::ZaldeRex\Activation).</summary>
        internal static SettingsNamespace Namespace => Registry;

        private static readonly SettingsNamespace Registry = new("Clean\\Activation");
    }
}
