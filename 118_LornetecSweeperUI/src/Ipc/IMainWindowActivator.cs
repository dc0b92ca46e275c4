namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
///     Brings the app's main window to the foreground and gives it keyboard focus.
/// </summary>
public interface IMainWindowActivator
{
    /// <summary>Activates (un-minimizes + foregrounds + focuses) the main window.</summary>
    void Activate();
}
