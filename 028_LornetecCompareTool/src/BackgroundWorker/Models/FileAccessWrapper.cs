/*
 * Exposes File.Exists through IFileAccessWrapper so callers can check file existence.
 */
using System.IO;

namespace Lornetec.CompareTool.BackgroundWorker.Models
{
    public class FileAccessWrapper : IFileAccessWrapper
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }
    }
}
