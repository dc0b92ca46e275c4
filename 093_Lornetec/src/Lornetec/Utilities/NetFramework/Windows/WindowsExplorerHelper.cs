using System.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Utilities.NetFramework.Windows
{
    /// <summary>
    /// Opens Windows Explorer on a folder, or on a file's folder with the file selected.
    /// </summary>
    public static class WindowsExplorerHelper
    {
        private const string ExplorerExecutable = "explorer.exe";

        /// <summary>
        /// Opens the folder of <paramref name="filePath"/> with the file selected.
        /// </summary>
        public static void ShowFileInExplorer(FilePath filePath)
        {
            Process.Start(new ProcessStartInfo(ExplorerExecutable, BuildSelectArguments(filePath))
            {
                UseShellExecute = true
            });
        }

        public static void OpenFolderInExplorer(string folder)
        {
            Process.Start(new ProcessStartInfo(ExplorerExecutable, Quote(folder))
            {
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Explorer's /select switch takes the path after a comma; the path is quoted so spaces
        /// and commas in it survive.
        /// </summary>
        internal static string BuildSelectArguments(string filePath) => "/select," + Quote(filePath);

        private static string Quote(string path) => "\"" + path + "\"";
    }
}
