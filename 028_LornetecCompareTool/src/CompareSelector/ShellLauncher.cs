using Lornetec.CompareTool.Shell;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Opens a new shell (main) window. The first shell becomes the primary one and opens at the
/// remembered size; later shells get the default size on the screen under the cursor, as torn-off
/// tab windows do.
/// </summary>
public class ShellLauncher
{
    private readonly IocContainer container;
    private readonly ShellWindowRegistry shellWindows;

    public ShellLauncher(IocContainer container, ShellWindowRegistry shellWindows)
    {
        this.container = container;
        this.shellWindows = shellWindows;
    }

    /// <summary>
    /// Must run on the UI thread. Each call resolves a new window from the container.
    /// </summary>
    public IShellWindow Launch()
    {
        var shell = container.Resolve<CompareShellWindow>();

        if (shellWindows.PrimaryShell is null)
        {
            shell.MarkPrimaryShell();
            ShellGeometry.ApplySize(shell, ShellGeometry.ReadSavedSize(), null);
        }
        else
        {
            ShellGeometry.ApplyDefaultSize(shell, ShellGeometry.CursorScreen(shell));
        }

        shell.Show();
        return shell;
    }
}
