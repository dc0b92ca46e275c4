using Avalonia.Threading;
using Lornetec.Sweeper.UI.Ipc;

namespace Lornetec.Sweeper.UI.Shell.Ipc;

/// <summary>
/// Shell implementation of <see cref="IMainWindowActivator"/>.
/// Always marshals the activation to the Avalonia UI thread.
/// </summary>
internal sealed class ShellMainWindowActivator : IMainWindowActivator
{
    public void Activate()
    {
        // Posted rather than invoked, so calls from IPC threads return at once and activation
        // happens later on the UI thread.
        Dispatcher.UIThread.Post(App.ActivateMainWindow);
    }
}
