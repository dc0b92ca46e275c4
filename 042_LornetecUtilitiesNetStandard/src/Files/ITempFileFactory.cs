using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>Creates files and directories in a temp area.</summary>
    public interface ITempFileFactory
    {
        TempFile FromFileName(string fileName);

        TempFile FromFileName(FileName fileName);

        TempFile FromBytes(string fileName, byte[] bytes);

        TempFile FromBytes(FileName fileName, byte[] bytes);

        Task<TempFile> FromBytesAsync(FileName fileName, byte[] bytes, CancellationToken? cancellationToken = null);

        TempFile FromContent(string fileName, string content);

        TempFile FromContent(FileName fileName, string content);

        TempFile FromStream(string fileName, MemoryStream stream);

        TempFile FromStream(FileName fileName, MemoryStream stream);

        /// <summary>Copies <paramref name="filePath"/> into the temp area, optionally under <paramref name="newName"/>.</summary>
        TempFile AsCopyOfExistingFile(FilePath filePath, FileName newName = null);

        /// <summary>A new directory in the temp area; it is not created on disk until written to.</summary>
        Directory GetNewTempDirectory(string name = null);

        int GetApproxDirectoryLength();

        /// <summary>The root directory all files of this factory go under.</summary>
        Directory TempDirectory { get; }

        /// <summary>Every file under <see cref="TempDirectory"/>, in all session folders.</summary>
        IEnumerable<TempFile> EnumerateAllExistingTempFiles();

        /// <summary>Every directory under <see cref="TempDirectory"/>, recursively.</summary>
        IEnumerable<Directory> EnumerateAllExistingTempDirectories();
    }
}
