using System;
using System.IO;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>A local copy of an input file, with the time it was last written when the copy was made.</summary>
    public class LocalFile
    {
        public LocalFile(FilePath filePath)
        {
            this.FilePath = filePath;
            this.DateModified = File.GetLastWriteTime((string)filePath);
        }

        public FilePath FilePath { get; }

        public FileName FileName => this.FilePath.Name;

        public DateTime DateModified { get; }
    }
}
