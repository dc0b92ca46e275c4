/*
 * Launches with a config and asynchronously returns a sequence of IInputFile; bringToFront
 * defaults to true.
 */
using Lornetec.Dms.InputFile;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lornetec.FileManager
{
    public interface IFileManagerWindowLauncher
    {
        Task<IEnumerable<IInputFile>> LaunchAsync(IFileManagerConfig fileManagerConfig, bool bringToFront = true);
        void Clean();
    }
}
