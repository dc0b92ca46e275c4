using Lornetec.Settings;
using System;
using System.IO;

namespace Lornetec.CompareTool.LogsViewer;

/// <summary>
/// Provides safe access to log file paths.
/// </summary>
public static class LogFilePaths
{
    /// <summary>
    /// Gets the base folder path where logs are stored.
    /// </summary>
    public static string FolderPath => Path.Combine(
        ProductDirectories.ElraVanLocalAppData,
        "elravan");

    /// <summary>
    /// Gets the full path to the specified log file.
    /// Ensures the resulting path stays within the logs folder.
    /// </summary>
    public static string GetFilePath(LogFileType logType)
    {
        var fileName = GetFileName(logType);
        var candidate = Path.GetFullPath(Path.Combine(FolderPath, fileName));
        var allowedRoot = Path.GetFullPath(FolderPath);

        // Case-insensitive prefix test against the resolved folder; a file name containing ".."
        // that resolves outside the folder throws.
        if (!candidate.StartsWith(allowedRoot, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Invalid log file path: resolved path escapes logs directory");
        }

        return candidate;
    }

    /// <summary>
    /// Gets the file name for the specified log type.
    /// </summary>
    public static string GetFileName(LogFileType logType)
    {
        return $"{logType.ToString().ToLowerInvariant()}.log";
    }

    /// <summary>
    /// Tries to parse a log type from its key (lowercase name).
    /// </summary>
    public static bool TryParse(string key, out LogFileType logType)
    {
        // Enum.TryParse also accepts numeric strings, and defined enum names in any casing.
        return Enum.TryParse<LogFileType>(key, ignoreCase: true, out logType);
    }
}
