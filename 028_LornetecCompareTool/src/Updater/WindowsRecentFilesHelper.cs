using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.Updater;

public static class WindowsRecentFilesHelper
{
    public static IEnumerable<string> GetRecentFiles()
    {
        return GetRecentFiles(info => true);
    }

    public static IEnumerable<string> GetRecentSupportedFiles()
    {
        return GetRecentFiles(IsSupportedDocument);
    }

    /// <summary>
    /// Lazily enumerated: the Recent folder is read only when the caller iterates, and each call
    /// reads it again.
    /// </summary>
    public static IEnumerable<string> GetRecentFiles(Func<FileInfo, bool> condition)
    {
        var dirInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Recent));

        foreach (var info in dirInfo.GetFiles().Where(condition))
        {
            yield return info.FullName;
        }
    }

    /// <summary>
    /// Matched on the extension of the entry's name in the Recent folder with any shortcut extension
    /// removed, not on the file it points to.
    /// </summary>
    private static bool IsSupportedDocument(FileInfo info) => FileExtensions.SupportedDocumentExtensions.Contains((string.Equals(info.Extension, ".lnk", StringComparison.OrdinalIgnoreCase) ? Path.GetFileNameWithoutExtension(info.FullName) : info.FullName).GetExtension());
}
