using System;
using System.IO;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>A file created in the temp area. It is not deleted automatically; see <see cref="AsDisposable"/>.</summary>
    public class TempFile
    {
        public TempFile(FilePath filePath)
        {
            this.FilePath = filePath;
        }

        public FilePath FilePath { get; }

        /// <summary>Size of the file in bytes.</summary>
        public long Length => new FileInfo((string)this.FilePath).Length;

        public static TempFile From(FilePath filePath)
        {
            return new TempFile(filePath);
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
