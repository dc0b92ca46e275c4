/*
 * Defines the one override policy for the Clean settings. Each entry is a section path and key
 * name pair: the three product-key entries are ignored, and the two Reporting flags are forced
 * off.
 */
using Lornetec.Settings;

namespace Lornetec.Sweeper.UI.Settings
{
    /// <summary>
    /// Settings override policy: product-key overrides under <c>Clean</c> and <c>Clean\Activation</c>
    /// are ignored, and <c>Clean\Reporting:SendStatistics</c> and <c>SendErrorReports</c> are forced off.
    /// </summary>
    internal static class CleanOverridePolicy
    {
        /// <summary>
        /// nameof keeps the key strings in step with the settings class members, so renaming a
        /// property updates the policy; section paths use backslash separators.
        /// </summary>
        public static readonly SettingsOverridePolicy Instance = new SettingsOverridePolicy
        {
            Ignored = new[]
            {
                ("Clean\\Activation", nameof(Lornetec.Sweeper.UI.Settings.Clean.Activation.ActivatedProductKey)),
                ("Clean\\Activation", nameof(Lornetec.Sweeper.UI.Settings.Clean.Activation.ProductKey)),
                ("Clean",             nameof(Lornetec.Sweeper.UI.Settings.Clean.ProductKey)),
            },
            ForceOff = new[]
            {
                ("Clean\\Reporting",
                    nameof(Lornetec.Sweeper.UI.Settings.Clean.Reporting.SendStatistics)),
                ("Clean\\Reporting",
                    nameof(Lornetec.Sweeper.UI.Settings.Clean.Reporting.SendErrorReports)),
            },
        };
    }
}
