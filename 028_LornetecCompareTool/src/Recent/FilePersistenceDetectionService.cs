/*
 * Decides whether a file the user picked belongs in the recent-files list. ShouldRememberFile
 * rejects empty paths and Text sources and remembers every other non-Local source. For Local files
 * it defers to IsValidPersistentPath, which rejects any path under one of the roots in
 * TemporaryDirectories.
 */
using System.IO;
using Lornetec.Dms;
using log4net;

namespace Lornetec.CompareTool.Recent;

/// <summary>
/// Service to detect whether a selected local file is in a persistent location or temporary
/// </summary>
public class FilePersistenceDetectionService : IFilePersistenceDetectionService
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(FilePersistenceDetectionService));
    /// <summary>
    /// The roots are gathered once at type load, and each check normalises them with
    /// Path.GetFullPath before comparing.
    /// </summary>
    private static readonly string[] TemporaryDirectories = new[]
    {
        Path.GetTempPath(),
        Environment.GetFolderPath(Environment.SpecialFolder.InternetCache),
        Path.Combine(Path.GetTempPath(), "LornetecHttpUploads"),
    };

    /// <inheritdoc />
    public bool ShouldRememberFile(string filePath, FileSource source)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            Logger.Debug("File path is null or empty, not remembering");
            return false;
        }

        Logger.Debug($"Evaluating file for recent files: Path='{filePath}', Source={source}");

        switch (source)
        {
            case FileSource.Local:
            case FileSource.Text:
            {
                // Text shares the case block with Local but is turned away here, so only Local
                // files reach the persistence check.
                if (source == FileSource.Text)
                {
                    Logger.Debug("Text/base64 file, not remembering");
                    return false;
                }
                var isPersistent = IsValidPersistentPath(filePath, source);
                Logger.Debug($"Local file persistence check result: {isPersistent}");
                return isPersistent;
            }
            default:
                // Always remember DMS files
                Logger.Debug($"DMS file with source {source}, remembering");
                return true;
        }
    }

    /// <inheritdoc />
    public bool IsValidPersistentPath(string filePath, FileSource source)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            return false;
        }

        if (IsInTemporaryDirectory(filePath))
        {
            Logger.Debug($"File is in temporary directory: {filePath}");
            return false;
        }

        return true;
    }

    public bool IsInTemporaryDirectory(string filePath)
    {
        try
        {
            var fullPath = Path.GetFullPath(filePath);
            return TemporaryDirectories.Any(tempDir => fullPath.StartsWith(Path.GetFullPath(tempDir), StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            Logger.Debug($"Error checking if path is temporary: {ex.Message}");
            return false;
        }
    }
}
