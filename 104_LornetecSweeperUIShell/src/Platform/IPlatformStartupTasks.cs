/*
 * Declares a contract with one parameterless Run method that returns nothing.
 */
namespace Lornetec.Sweeper.UI.Shell.Platform
{
    public interface IPlatformStartupTasks
    {
        void Run();
    }
}
