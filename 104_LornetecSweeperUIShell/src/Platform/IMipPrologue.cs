/*
 * Declares a contract whose asynchronous RunAsync takes an ArtefactHandle and an optional display
 * path and yields a MipPrologue.
 */
using System.Threading.Tasks;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Platform
{
    public interface IMipPrologue
    {
        Task<MipPrologue> RunAsync(ArtefactHandle handle, string displayPath = null);
    }
}
