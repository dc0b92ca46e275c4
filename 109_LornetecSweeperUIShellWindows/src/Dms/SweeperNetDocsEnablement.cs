using Lornetec.Dms.NetDocuments;
using Lornetec.Sweeper.UI.Shell.Settings;
using System;

namespace Lornetec.Sweeper.UI.Shell.Windows.Dms
{
    /// <summary>
    /// Resolves NetDocuments enablement for Sweeper. When <see cref="SweeperNetDocsSettings.Enabled"/>
    /// is read-only its value is used; otherwise NetDocuments is enabled when the NetDocuments
    /// client is installed on this machine.
    /// </summary>
    internal static class SweeperNetDocsEnablement
    {
        /// <summary>
        /// Whether the NetDocuments client is installed, checked once per process.
        /// </summary>
        private static readonly Lazy<bool> NetDocsClientPresent = new(() => NetDocsService.IsNetDocInstalled());

        /// <summary>
        /// Effective NetDocuments enablement for this process.
        /// </summary>
        public static bool IsEffectivelyEnabled =>
            SweeperNetDocsSettings.Enabled.IsReadOnly
                ? SweeperNetDocsSettings.Enabled.Value
                : NetDocsClientPresent.Value;
    }
}
