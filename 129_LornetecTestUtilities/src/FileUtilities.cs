using System;
using System.Web;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.TestUtilities
{
    public static class FileUtilities
    {
        public static void PrintDebug(FilePath filePath, string name)
        {
            // A null name falls back to "File".
            if (name == null)
                name = "File";
            // Prints the path as a clickable file URL with the path part URL-encoded.
            Console.WriteLine(name + ": file:///" + HttpUtility.UrlPathEncode(filePath.AsPosix()) + "\\n\"");
        }
    }
}
