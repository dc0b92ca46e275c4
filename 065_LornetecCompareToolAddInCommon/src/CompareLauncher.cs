using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Ipc;

namespace Lornetec.CompareTool.AddIn.Common
{
    public static class CompareLauncher
    {
        public enum CompareVersionsMode
        {
            Latest,
            All,
        }

        public static void SelectLeft(FilePath filePath, string source) =>
            Send(LornetecIpcUri.ComparePair(filePath.AsPosix(), ComparePairSide.Left, source));

        public static void SelectRight(FilePath filePath, string source) =>
            Send(LornetecIpcUri.ComparePair(filePath.AsPosix(), ComparePairSide.Right, source));

        /// <summary>
        /// The mode is sent as its member name, "Latest" or "All", so renaming a member changes the
        /// value sent.
        /// </summary>
        public static void CompareVersions(FilePath filePath, string source, CompareVersionsMode mode = CompareVersionsMode.Latest) =>
            Send(LornetecIpcUri.CompareVersions(filePath.AsPosix(), mode.ToString(), source));

        public static void Compare(List<string> documents, string source) =>
            Send(LornetecIpcUri.CompareFiles(documents, source, false));

        private static void Send(System.Uri message) => DesktopProtocolLauncher.Launch(message);
    }
}
