/*
 * Describes a local file by name, path, optional modified time and size.
 */
using System;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms;

public interface ILocalFile
{
    FileName FileName { get; }
    FilePath FilePath { get; }
    DateTime? DateModified { get; }
    long FileSize { get; }
}
