using System;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>A temp file that is deleted when disposed; deletion errors are ignored.</summary>
    public sealed class DisposableTempFile : TempFile, IDisposable
    {
        public DisposableTempFile(FilePath filePath)
            : base(filePath)
        {
        }

        public void Dispose()
        {
            this.Delete(true);
        }
    }
}
