using System;
using System.Threading.Tasks;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Leaving the application: every shell window is closed first (each may ask the user to confirm),
/// and the application shuts down only when all of them closed.
/// </summary>
internal static class ShellExit
{
    /// <returns>True when the application shuts down, false when a window stayed open (the user cancelled).</returns>
    public static async Task<bool> ExitAsync(IShellManager shellManager, Action shutdown)
    {
        if (shellManager is ShellManager shells && !await shells.CloseAllShellsAsync())
        {
            return false;
        }

        shutdown();
        return true;
    }
}
