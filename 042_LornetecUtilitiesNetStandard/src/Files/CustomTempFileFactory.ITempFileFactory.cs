using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary><see cref="ITempFileFactory"/> over this directory, without a session id.</summary>
    public partial class CustomTempFileFactory : ITempFileFactory
    {
        /// <summary>
        /// Each member forwards to the public overload of the same name, so interface callers and
        /// direct callers get the same behaviour.
        /// </summary>
        TempFile ITempFileFactory.FromFileName(string fileName) => this.FromFileName(fileName);

        TempFile ITempFileFactory.FromFileName(FileName fileName) => this.FromFileName(fileName);

        TempFile ITempFileFactory.FromBytes(string fileName, byte[] bytes) => this.FromBytes(fileName, bytes);

        TempFile ITempFileFactory.FromBytes(FileName fileName, byte[] bytes) => this.FromBytes(fileName, bytes);

        /// <summary>
        /// The interface has no third argument, so null goes in its place.
        /// </summary>
        Task<TempFile> ITempFileFactory.FromBytesAsync(FileName fileName, byte[] bytes, CancellationToken? cancellationToken)
            => this.FromBytesAsync(fileName, bytes, null, cancellationToken);

        TempFile ITempFileFactory.FromContent(string fileName, string content) => this.FromContent(fileName, content);

        TempFile ITempFileFactory.FromContent(FileName fileName, string content) => this.FromContent(fileName, content);

        TempFile ITempFileFactory.FromStream(string fileName, MemoryStream stream) => this.FromStream(fileName, stream);

        TempFile ITempFileFactory.FromStream(FileName fileName, MemoryStream stream) => this.FromStream(fileName, stream);

        TempFile ITempFileFactory.AsCopyOfExistingFile(FilePath filePath, FileName newName)
            => this.AsCopyOfExistingFile(filePath, newName);

        Directory ITempFileFactory.GetNewTempDirectory(string name) => this.GetTempDirectory(name);

        /// <summary>
        /// Returns this factory's own directory field, where the session factory returns the shared
        /// root.
        /// </summary>
        Directory ITempFileFactory.TempDirectory => this.tempDirectory;
    }
}
