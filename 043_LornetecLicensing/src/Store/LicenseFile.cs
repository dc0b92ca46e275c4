using System.IO;
using System.Text;

namespace Lornetec.Licensing.Store
{
    /// <summary>
    /// Reads a licence from an arbitrary path, with the same sharing flags
    /// <see cref="FileLicenseStore.Load"/> uses on the real one.
    /// </summary>
    public static class LicenseFile
    {
        /// <summary>
        /// Throws FileNotFoundException or DirectoryNotFoundException when the file is absent,
        /// unlike the store, which returns null.
        /// </summary>
        public static string ReadAllText(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                                           FileShare.Read | FileShare.Write | FileShare.Delete))
            using (var sr = new StreamReader(fs, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
