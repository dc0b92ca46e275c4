/*
 * Creates temp files and temp directories under one root directory given to the constructor. Every
 * file-creating method builds its path through CreateNewFilePath. That method places the file in a
 * session subdirectory, which is either the one the caller names or a new one made from a short
 * name prefix plus a random identifier. It may also add a random suffix to the name and applies
 * the Windows path-length strategy before calling EnsureWritable. String overloads parse the name
 * and forward, and text content becomes UTF-8 bytes. The async writer deletes its file on any
 * failure.
 */
using System;
using System.Linq;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Utilities.NetStandard.Files
{
    public partial class CustomTempFileFactory
    {
        /// <summary>
        /// Root for every session subdirectory, temp file and named temp directory; set once by the
        /// constructor.
        /// </summary>
        private readonly Directory tempDirectory;

        public CustomTempFileFactory(Directory tempDirectory)
        {
            this.tempDirectory = tempDirectory;
        }

        public TempFile FromFileName(string filename,
            string sessionId = null,
            WindowsPathLengthStrategy windowsPathLengthStrategy = WindowsPathLengthStrategy.TruncateToFit)
        {
            // String overloads parse with FileName.Parse and forward to the FileName overload with
            // the same arguments.
            var fileName = FileName.Parse(filename);
            return new TempFile(CreateNewFilePath(fileName, sessionId, windowsPathLengthStrategy));
        }

        public TempFile FromFileName(FileName fileName,
            string sessionId = null,
            WindowsPathLengthStrategy windowsPathLengthStrategy = WindowsPathLengthStrategy.TruncateToFit)
        {
            return new TempFile(CreateNewFilePath(fileName, sessionId, windowsPathLengthStrategy));
        }

        /// <param name="newName">If specified, the new name is used as-is, skipping the
        ///     <see cref="TempFile.SuffixName"/>,
        ///     so, make sure this name is really unique.
        ///     The file extension is unchanged, though.
        /// </param>
        public TempFile AsCopyOfExistingFile(FilePath filePath,
            FileName newName = null,
            string sessionId = null,
            WindowsPathLengthStrategy windowsPathLengthStrategy = WindowsPathLengthStrategy.TruncateToFit)
        {
            if (!filePath.Exists)
            {
                throw new System.IO.FileNotFoundException("File not found.", (string)filePath);
            }
            // An explicit newName is used as-is: addSuffix is false, so no random suffix is added
            // even with a session id, and CopyTo is called with overwrite false.
            var fileName = newName ?? filePath.Name;

            var copyFilePath = CreateNewFilePath(fileName, sessionId, windowsPathLengthStrategy, addSuffix: newName == null);
            filePath.CopyTo(copyFilePath, overwrite: false);
            return new TempFile(copyFilePath);
        }

        public TempFile FromBytes(string fileName,
            byte[] bytes,
            string sessionId = null,
            WindowsPathLengthStrategy windowsPathLengthStrategy = WindowsPathLengthStrategy.TruncateToFit)
        {
            var name = FileName.Parse(fileName);
            return FromBytes(name, bytes, sessionId, windowsPathLengthStrategy);
        }

        public TempFile FromBytes(FileName fileName,
            byte[] bytes,
            string sessionId = null,
            WindowsPathLengthStrategy windowsPathLengthStrategy = WindowsPathLengthStrategy.TruncateToFit)
        {
            var tempFilePath = CreateNewFilePath(fileName, sessionId, windowsPathLengthStrategy);
            IoTools.WriteAllBytes((string)tempFilePath, bytes);
            return new TempFile(tempFilePath);
        }

        public TempFile FromContent(string fileName,
            string content,
            string sessionId = null,
            WindowsPathLengthStrategy windowsPathLengthStrategy = WindowsPathLengthStrategy.TruncateToFit)
        {
            var name = FileName.Parse(fileName);
            return FromContent(name, content, sessionId, windowsPathLengthStrategy);
        }

        public TempFile FromContent(FileName fileName,
            string content,
            string sessionId = null,
            WindowsPathLengthStrategy windowsPathLengthStrategy = WindowsPathLengthStrategy.TruncateToFit)
        {
            // Encoding.UTF8.GetBytes emits no byte-order mark, so the file holds just the encoded
            // text.
            return FromBytes(fileName, System.Text.Encoding.UTF8.GetBytes(content), sessionId, windowsPathLengthStrategy);
        }

        public TempFile FromStream(string filename,
            System.IO.MemoryStream stream,
            string sessionId = null,
            WindowsPathLengthStrategy windowsPathLengthStrategy = WindowsPathLengthStrategy.TruncateToFit)
        {
            var name = FileName.Parse(filename);
            return FromStream(name, stream, sessionId, windowsPathLengthStrategy);
        }

        public TempFile FromStream(FileName fileName,
            System.IO.MemoryStream stream,
            string sessionId = null,
            WindowsPathLengthStrategy windowsPathLengthStrategy = WindowsPathLengthStrategy.TruncateToFit)
        {
            var tempFilePath = CreateNewFilePath(fileName, sessionId, windowsPathLengthStrategy);
            IoTools.Do(() =>
                {
                    using var fileStream = System.IO.File.Create((string)tempFilePath);
                    // MemoryStream.WriteTo copies the whole buffer regardless of the stream's
                    // Position, so the caller need not rewind it.
                    stream.WriteTo(fileStream);
                    fileStream.Close();
                    return true;
                });
            return new TempFile(tempFilePath);
        }

        public async Task<TempFile> FromBytesAsync(
            FileName fileName,
            byte[] bytes,
            string sessionId = null,
            CancellationToken? cancellationToken = null)
        {
            // Goes through FromFileName, so the path always uses the default TruncateToFit
            // strategy; this overload takes no strategy.
            var tempFile = FromFileName(fileName, sessionId);
            try
            {
                await IoTools.WriteAllBytesAsync((string)tempFile.FilePath, bytes, cancellationToken);
                // Catches a cancellation signalled after the write completed, so a cancelled call
                // does not return a file.
                cancellationToken?.ThrowIfCancellationRequested();
                return tempFile;
            }
            catch (Exception)
            {
                // Any failure, cancellation included, removes the file before the original
                // exception is rethrown.
                tempFile.Delete(true);
                throw;
            }
        }

        public System.Collections.Generic.IEnumerable<TempFile> EnumerateAllExistingTempFiles()
        {
            return this.tempDirectory
                .Glob("*", SearchOptions.AllDirectories)
                .Select(TempFile.From);
        }

        public System.Collections.Generic.IEnumerable<Directory> EnumerateAllExistingTempDirectories()
        {
            // Recursive, so nested directories are listed along with the session directories;
            // nothing is enumerated until the result is iterated.
            return System.IO.Directory
                .EnumerateDirectories(
                    path: (string)this.tempDirectory,
                    searchPattern: "*",
                    searchOption: System.IO.SearchOption.AllDirectories)
                .Select(p => new Directory(p));

        }

        public Directory GetTempDirectory(string? name = null)
        {
            // Without a name, an Identifier(8) value becomes the subdirectory name.
            return this.tempDirectory / (name ?? GuidExtensions.Identifier(8)).Dir();
        }

        private FilePath CreateNewFilePath(FileName fileName,
            string sessionId,
            WindowsPathLengthStrategy windowsPathLengthStrategy,
            bool addSuffix = true)
        {
            // With a caller-supplied session id, files of the same name can land in one directory,
            // so "-" plus Identifier(3) is appended unless addSuffix is false. A generated session
            // id already gives the file its own directory, so no suffix is added then.
            if (sessionId != null && addSuffix)
            {
                fileName = fileName.WithSuffix("-" + GuidExtensions.Identifier(3));
            }

            if (sessionId == null)
            {
                // Example: sessionId null and name report.pdf give Prefix "repo", so the directory
                // is "repo-" followed by Identifier(6).
                sessionId = MakeNewSessionId(fileName);
            }

            var path = this.tempDirectory / sessionId.Dir() / fileName;
            // Paths over 256 characters go by the strategy. UseAsIs keeps the path and
            // TruncateToFit trims it to 256 via TrimToLength. ThrowException throws, and any other
            // enum value raises InvalidCaseException.
            if (path.Length > 256)
            {
                switch (windowsPathLengthStrategy)
                {
                    case WindowsPathLengthStrategy.UseAsIs:
                        break;
                    case WindowsPathLengthStrategy.TruncateToFit:
                        path = path.TrimToLength(256);
                        break;
                    case WindowsPathLengthStrategy.ThrowException:
                        throw new LornetecIoException("Too long path for Windows.");
                    default:
                        throw new InvalidCaseException(windowsPathLengthStrategy);
                }
            }

            return path.EnsureWritable();
        }

        private static string MakeNewSessionId(FileName fileName)
        {
            var prefix = Prefix(fileName);
            var id = GuidExtensions.Identifier(6);
            return prefix + "-" + id;
        }

        /// <summary>
        ///  For debugging only, or artificial tests of various limit situations.
        /// </summary>
        public int GetApproxDirectoryLength()
        {
            // Mirrors MakeNewSessionId: 4 for Prefix, 6 for Identifier(6) and 2 for delimiters.
            // For example, a 20-character root gives 32. The file name and any suffix are not
            // counted.
            var lengths
                = this.tempDirectory.ToString().Length
                  + 4 // For prefix
                  + 6 // For id
                  + 2 // For delimiters
                ;

            return lengths;
        }

        private static string Prefix(FileName fileName, int length = 4)
        {
            // Keeps at most the first length characters and turns dots into underscores: "ab.cdef"
            // gives "ab_c", while "a.b", shorter than 4, gives "a_b".
            return ($"{fileName}".Length < length ? $"{fileName}" : $"{fileName}".Substring(0, length))
                .Replace('.', '_');
        }
    }
}
