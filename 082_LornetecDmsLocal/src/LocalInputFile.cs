using System;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Local;

/// <summary>
/// Represents a local file input from the local file system.
/// </summary>
public record LocalInputFile : Lornetec.Dms.InputFile.IInputFile
{
    /// <param name="resourcePath">The local file path.</param>
    public LocalInputFile(string resourcePath)
    {
        // The file name is derived from the path, so an empty path is rejected here rather than
        // failing later.
        if (string.IsNullOrEmpty(resourcePath))
        {
            throw new ArgumentException("Resource path must not be null or empty.", nameof(resourcePath));
        }

        ResourcePath = resourcePath;
        OriginalFileName = ((FilePath)resourcePath).Name;
    }

    /// <inheritdoc />
    public string ResourcePath { get; }

    /// <inheritdoc />
    public FileName OriginalFileName { get; }
    
    /// <inheritdoc />
    public FileSource Source => FileSource.Local;
    
    /// <inheritdoc />
    public FileName DisplayFileName => OriginalFileName;

    /// <summary>
    /// Two inputs are equal when their resource paths match exactly, case included, whatever their
    /// concrete type.
    /// </summary>
    public bool Equals(IInputFile? other)
    {
        return other is not null && ResourcePath == other.ResourcePath;
    }
}
