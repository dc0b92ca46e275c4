using System;
using ElraVan.Hosting.Avalonia;

namespace Lornetec.CompareTool.Shell;

public static class CompareShellHost
{
    /// <summary>
    /// Configures the app to host Avalonia windows.  Call from main in desktop processes at startup.
    /// </summary>
    /// <param name="registry">This is the object that knows which heavyweight shell presenters exist (e.g., the StandaloneWindow).</param>
    /// <param name="log"></param>
    public static void Setup(ShellWindowRegistry registry, Action<string>? log = null)
    {
        // The Avalonia app must be bootstrapped before dialog owners are installed, since they
        // rely on its windows.
        AvaloniaHostBootstrap.Setup<CompareShellApp>(log);

        // Make modal confirmation dialogs (IDialogService.Prompt*) parent to the shell window.
        // Otherwise, it parents to the owning tab — making some buttons unreachable.
        ShellDialogOwners.Install(registry);
    }
}
