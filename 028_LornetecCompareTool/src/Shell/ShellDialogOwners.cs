using Lornetec.CompareTool.CustomControls;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Makes the shell windows the native owners of WPF dialogs that have no WPF parent, so a modal
/// dialog sits over the shell window rather than over the tab content it came from.
/// </summary>
internal static class ShellDialogOwners
{
    public static void Install(ShellWindowRegistry registry)
    {
        WindowDialogHelper.ShellOwnerHwndProvider = () => registry.OwnerHwndForDialogs;
        WindowDialogHelper.ActiveShellOwnerHwndProvider = () => registry.ActiveShellHwndForDialogs;
    }
}
