using Lornetec.CompareTool.Setup;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker
{
    /// <summary>
    /// Class providing neccessary methods for handling the Named Pipe.
    /// </summary>
    internal static class NamedPipeHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// In case of authorization issue with the Named Pipe (caused by a race condition while switching Windows accounts)
        /// </summary>
        internal static void CleanupAfterUnauthorizedAccess()
        {
            try
            {
                // Only non-MSI installs have their per-user context menu entry removed here; MSI
                // installs are left untouched.
                if (AppInstall.AppInstaller != AppInstall.InstallerType.Msi)
                {
                    WindowsShell.RemoveContextMenuDirectoryEntry(SetupShared.InstallScope.User);
                }
            }
            catch
            {
                // Any failure is logged and swallowed, so this cleanup never throws to its caller.
                Log.Warn("Unable to turn off BackgroundComparisonListenerEnabled");
            }
        }
    }
}
