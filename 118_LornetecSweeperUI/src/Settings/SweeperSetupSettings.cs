using Lornetec.Settings;

namespace Lornetec.Sweeper.UI.Settings
{
    /// <summary>
    /// Setup state kept under the product root "Clean".
    /// </summary>
    internal static class SweeperSetupSettings
    {
        private static readonly SettingsNamespace Registry = new("Clean");

        /// <summary>
        /// True once the person removed the classic context-menu entry; a per-user install then
        /// leaves it out. Kept per user.
        /// </summary>
        public static readonly BooleanSetting UserRemovedDefaultContextMenu =
            Registry.Bool("UserRemovedDefaultContextMenu", false, TierScope.UserOnly);
    }
}
