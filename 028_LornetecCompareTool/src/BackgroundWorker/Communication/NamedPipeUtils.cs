/*
 * After a denied pipe access, removes the per-user directory context-menu entry unless the app was
 * installed by MSI. Any exception inside the try is logged as a warning instead of being thrown.
 */
using Lornetec.CompareTool.Ipc.NamedPipe;
using log4net;
using Microsoft.Win32;

namespace Lornetec.CompareTool.BackgroundWorker.Communication
{
    internal static class NamedPipeUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NamedPipeUtils));

        internal static void CleanupAfterUnauthorizedAccess()
        {
            try
            {
                // MSI installs are left untouched, and every other installer type has its
                // user-scope entry removed.
                if (Lornetec.CompareTool.Setup.AppInstall.AppInstaller != Lornetec.CompareTool.Setup.AppInstall.InstallerType.Msi)
                {
                    Lornetec.CompareTool.Setup.WindowsShell.RemoveContextMenuDirectoryEntry(Lornetec.CompareTool.Setup.SetupShared.InstallScope.User);
                }
            }
            catch
            {
                Log.Warn("Unable to turn off BackgroundComparisonListenerEnabled");
            }
        }
    }
}
