/*
 * Exposes read-only Version and Channel strings through a public interface.
 */
namespace Lornetec.Sweeper.UI.Shell.Platform
{
    public interface IMsiInstallInfo
    {
        string Version { get; }
        string Channel { get; }
    }
}
