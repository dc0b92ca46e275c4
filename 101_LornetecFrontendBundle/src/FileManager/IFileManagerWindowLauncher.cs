using System.Collections.Generic;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;

namespace Lornetec.FrontendBundle.FileManager
{
    /**
     * Spawns an HTML Chromium-based file manager with the Frontend Bridge
     */
    public interface IFileManagerWindowLauncher
    {
        /// <summary>
        /// Resolves to the files the user picked. bringToFront defaults to true, so the window is
        /// focused unless told otherwise.
        /// </summary>
        Task<IEnumerable<IInputFile>> LaunchAsync(
            IFileManagerConfig fileManagerConfig,
            bool bringToFront = true
        );
        void Clean();
    }
}
