/*
 * Identifies an input file by source, resource path and two names, with equality against other
 * input files.
 */
using System;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.InputFile;

public interface IInputFile : IEquatable<IInputFile>
{
    FileSource Source { get; }
    
    string ResourcePath { get; }

    FileName DisplayFileName { get; }
    
    FileName OriginalFileName { get; }
}
