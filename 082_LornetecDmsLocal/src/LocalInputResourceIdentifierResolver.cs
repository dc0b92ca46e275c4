using System;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms.Local;

/// <summary>
/// Local file system resolver that handles file URLs and local paths.
/// </summary>
public class LocalInputResourceIdentifierResolver :  IInputResourceIdentifierResolver
{
    /// <inheritdoc />
    public FileSource Source => FileSource.Local;

    /// <inheritdoc />
    public bool CanHandle(string resourceIdentifier)
    {
        if (string.IsNullOrWhiteSpace(resourceIdentifier))
            return false;

        // Lower-cased once so that every prefix check below is case-insensitive; only the checks
        // use it, and Resolve gets the original string.
        var scheme = resourceIdentifier.ToLowerInvariant();

        if (scheme.StartsWith("file://", StringComparison.Ordinal))
            return true;

        // Windows drive letter or absolute path
        if (scheme.Length >= 3 && scheme[1] == ':' && (scheme[2] == '\\' || scheme[2] == '/'))
            return true;

        // UNC path, double backslash or double slash
        if (scheme.StartsWith(@"\\", StringComparison.Ordinal) || scheme.StartsWith("//", StringComparison.Ordinal))
            return true;

        // NT native path prefix
        if (scheme.StartsWith(@"\??\", StringComparison.Ordinal))
            return true;

        // Anything else, including relative paths and other URL schemes, is left to other
        // resolvers.
        return false;
    }

    /// <inheritdoc />
    public IInputFile Resolve(string resourceIdentifier)
    {
        if (resourceIdentifier.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            resourceIdentifier = new Uri(resourceIdentifier).LocalPath;
        return new LocalInputFile(resourceIdentifier);
    }
}
