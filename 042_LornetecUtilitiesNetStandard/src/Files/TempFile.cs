using System;
using System.IO;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>A file created in the temp area. It is not deleted automatically; see <see cref="AsDisposable"/>.</summary>
    public class TempFile
    {
        public TempFile(FilePath filePath, Directory tempDirectory = null)
        {
            this.FilePath = filePath;
            this.TempDirectory = tempDirectory ?? filePath.Parent;
        }

        public FilePath FilePath { get; }

        /// <summary>The temp directory the file belongs to; by default its containing directory.</summary>
        public Directory TempDirectory { get; }

        /// <summary>Size of the file in bytes.</summary>
        public long Length => new FileInfo((string)this.FilePath).Length;

        public static TempFile From(FilePath filePath)
        {
            return new TempFile(filePath);
        }

        /// <summary>A file staged by someone else in <paramref name="tempDirectory"/>.</summary>
        public static TempFile From(FilePath filePath, Directory tempDirectory)
        {
            return new TempFile(filePath, tempDirectory);
        }

        /// <summary>Wraps the file so disposing deletes it.</summary>
        public DisposableTempFile AsDisposable()
        {
            return new DisposableTempFile(this.FilePath);
        }

        /// <summary>
        /// Deletes the file if it exists. With <paramref name="ignoreErrors"/> a failure (file locked,
        /// no access) is swallowed, otherwise it is thrown.
        /// </summary>
        public void Delete(bool ignoreErrors = false)
        {
            try
            {
                if (this.FilePath.Exists)
                {
                    this.FilePath.Delete();
                }
            }
            catch (Exception e) when (ignoreErrors && (e is IOException || e is UnauthorizedAccessException))
            {
            }
        }

        public override string ToString() => this.FilePath.ToString();
    }
}
