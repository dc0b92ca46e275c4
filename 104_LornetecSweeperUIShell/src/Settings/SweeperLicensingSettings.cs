using Lornetec.Settings;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// The product root ("Clean"), where the licensing policy reader looks for managed product keys.
    /// </summary>
    internal static class SweeperLicensingSettings
    {
        /// <summary>The native settings registry namespace for these values (::ZaldeRex).</summary>
        internal static SettingsNamespace Namespace => Registry;

        /// <summary>
        /// Must match the PolicyNamespace of the product key reader and the "Clean" entry of the
        /// settings exporter.
        /// </summary>
        private static readonly SettingsNamespace Registry = new("Clean");
    }
}
