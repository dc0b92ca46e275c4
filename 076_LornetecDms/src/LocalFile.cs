using System;
using System.IO;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms;

/// <summary>
/// A loaded copy of an input file on local disk. The size and date are read once, when the copy
/// is taken; a file that cannot be read has no date and a size of 0.
/// </summary>
public class LocalFile : ILocalFile
{
    public LocalFile(FilePath filePath)
    {
        FilePath = filePath;

        var info = new FileInfo((string)filePath);
        if (info.Exists)
        {
            DateModified = info.LastWriteTime;
            FileSize = info.Length;
        }
    }

    public FileName FileName => FilePath.Name;

    public FilePath FilePath { get; }

    public DateTime? DateModified { get; }

    public long FileSize { get; }
}
