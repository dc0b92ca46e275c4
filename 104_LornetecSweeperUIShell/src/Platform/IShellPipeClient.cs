/*
 * Declares a contract whose TrySendMessage takes a string and reports the outcome as a bool.
 */
namespace Lornetec.Sweeper.UI.Shell.Platform
{
    public interface IShellPipeClient
    {
        bool TrySendMessage(string message);
    }
}
