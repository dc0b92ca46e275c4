using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>
    /// Entry point for temp files. Files go to a "Lornetec" folder under the user's temp path, each
    /// in its own session folder unless a session id is given.
    /// </summary>
    public static class TempFileFactory
    {
        private static readonly CustomTempFileFactory Root =
            new CustomTempFileFactory(new Directory(Path.Combine(Path.GetTempPath(), "Lornetec")));

        /// <summary>Factory without a session: every file gets its own new folder.</summary>
        public static ITempFileFactory Default { get; } = new SessionTempFileFactory();

        /// <summary>A factory whose files share the folder of <paramref name="sessionId"/> (a new folder per file when null).</summary>
        public static SessionTempFileFactory ForSession(string sessionId = null)
        {
            return new SessionTempFileFactory(sessionId);
        }

        /// <summary>
        /// A factory rooted at <paramref name="directory"/>; a relative directory is taken under the
        /// user's temp path.
        /// </summary>
        public static ITempFileFactory ForCustomDir(string directory)
        {
            return new CustomTempFileFactory(new Directory(Path.Combine(Path.GetTempPath(), directory)));
        }

        public static TempFile FromFileName(string fileName, string sessionId = null)
        {
            return Root.FromFileName(fileName, sessionId);
        }

        public static TempFile FromFileName(FileName fileName, string sessionId = null)
        {
            return Root.FromFileName(fileName, sessionId);
        }

        public static TempFile AsCopyOfExistingFile(FilePath filePath, FileName newName = null, string sessionId = null)
        {
            return Root.AsCopyOfExistingFile(filePath, newName, sessionId);
        }

        public static TempFile FromBytes(string fileName, byte[] bytes, string sessionId = null)
        {
            return Root.FromBytes(fileName, bytes, sessionId);
        }

        public static TempFile FromBytes(FileName fileName, byte[] bytes, string sessionId = null)
        {
            return Root.FromBytes(fileName, bytes, sessionId);
        }

        public static Task<TempFile> FromBytesAsync(FileName fileName, byte[] bytes, string sessionId = null, CancellationToken? cancellationToken = null)
        {
            return Root.FromBytesAsync(fileName, bytes, sessionId, cancellationToken);
        }

        public static TempFile FromContent(string fileName, string content, string sessionId = null)
        {
            return Root.FromContent(fileName, content, sessionId);
        }

        public static TempFile FromContent(FileName fileName, string content, string sessionId = null)
        {
            return Root.FromContent(fileName, content, sessionId);
        }

        public static TempFile FromStream(string fileName, MemoryStream stream, string sessionId = null)
        {
            return Root.FromStream(fileName, stream, sessionId);
        }

        public static TempFile FromStream(FileName fileName, MemoryStream stream, string sessionId = null)
        {
            return Root.FromStream(fileName, stream, sessionId);
        }

        public static Directory GetTempDirectory(string name = null)
        {
            return Root.GetTempDirectory(name);
        }

        /// <summary>The root folder of all temp files.</summary>
        public static Directory TempDirectory => ((ITempFileFactory)Root).TempDirectory;

        public static IEnumerable<TempFile> EnumerateAllExistingTempFiles()
        {
            return Root.EnumerateAllExistingTempFiles();
        }

        public static IEnumerable<Directory> EnumerateAllExistingTempDirectories()
        {
            return Root.EnumerateAllExistingTempDirectories();
        }

        public static int GetApproxDirectoryLength()
        {
            return Root.GetApproxDirectoryLength();
        }
    }
}
