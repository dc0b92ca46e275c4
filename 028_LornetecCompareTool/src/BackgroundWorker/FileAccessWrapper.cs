/*
 * Implements IFileAccessWrapper by passing Exists straight to File.Exists.
 */
using System.IO;

namespace Lornetec.CompareTool.BackgroundWorker
{
    public class FileAccessWrapper : IFileAccessWrapper
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }
    }
}
