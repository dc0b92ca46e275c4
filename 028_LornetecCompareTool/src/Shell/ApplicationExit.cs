using System.Threading.Tasks;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.Shell;

public class ApplicationExit : IApplicationExit
{
    private readonly IShellManager _shellManager;

    public ApplicationExit(
        IShellManager shellManager
        )
    {
        _shellManager = shellManager;
    }

    /// <summary>
    /// Exits the app, prompting the user as required.
    /// </summary>
    /// <returns>
    /// True if the app successfully exits, false if the user cancels the operation.
    /// </returns>
    public Task<bool> ExitAsync()
    {
        // The shell helper decides whether to prompt; shutdown runs only if the user does not
        // cancel.
        return ShellExit.ExitAsync(_shellManager, System.Windows.Application.Current.Shutdown);
    }
}
