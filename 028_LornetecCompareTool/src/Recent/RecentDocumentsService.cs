/*
 * Supplies recent-file lists from two places: the app's stored history and the user's Recent
 * folder. Both lists drop Local entries whose file no longer exists and any file type
 * DesktopFileTypesTools does not support. Both are then sorted newest first and cut to
 * RecentFilesList.Limit. ClearLocalStorage and Add write through RecentFilesLocalStorage and then
 * raise DataUpdated.
 */
using System.IO;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Recent;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetFramework.Extensions;
using log4net;

namespace Lornetec.CompareTool.Recent;

public class RecentDocumentsService : IRecentDocumentsService
{
    private readonly RecentFilesLocalStorage _recentFilesLocalStorage;
    private readonly DesktopFileTypesTools _desktopFileTypesTools;

    public RecentDocumentsService(RecentFilesLocalStorage recentFilesLocalStorage, DesktopFileTypesTools desktopFileTypesTools)
    {
        _recentFilesLocalStorage = recentFilesLocalStorage;
        _desktopFileTypesTools = desktopFileTypesTools;
    }

    /// <summary>
    /// Raised after each ClearLocalStorage or Add call. It stays null until someone subscribes,
    /// hence the ?.Invoke.
    /// </summary>
    public EventHandler DataUpdated { get; set; }

    public List<RecentFile> GetFromLocalStorage()
    {
        var allSuccessful = _recentFilesLocalStorage.GetAll().Files;
        var logger = LogManager.GetLogger(typeof(RecentDocumentsService));
        logger.Debug($"Total files in storage before filtering: {allSuccessful.Count}");
        
        var filtered = allSuccessful
            .Where(a => a.Source != FileSource.Local || File.Exists(a.Url))
            .Where(a => _desktopFileTypesTools.IsFileSupported(a.FileName.ToString()))
            .ToList();
            
        logger.Debug($"Files after filtering: {filtered.Count}");
        
        // This block only logs diagnostics. When filtering removed everything, it logs existence
        // and support for the first three stored files.
        if (allSuccessful.Count > 0 && filtered.Count == 0)
        {
            logger.Debug("All files were filtered out. Checking reasons:");
            foreach (var file in allSuccessful.Take(3))
            {
                var fileExists = file.Source != FileSource.Local || File.Exists(file.Url);
                var isSupported = _desktopFileTypesTools.IsFileSupported(file.FileName.ToString());
                logger.Debug($"File: {file.FileName}, Exists: {fileExists}, Supported: {isSupported}");
            }
        }
        
        return filtered
            .OrderByDescending(f => f.Timestamp)
            .Take(RecentFilesList.Limit)
            .ToList();
    }

    public List<RecentFile> GetFromQuickAccess()
    {
        var directory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Recent));
        // Each entry in the Recent folder is resolved with GetTargetFilePath. Entries whose target
        // comes back null are skipped, and the entry's LastWriteTime serves as the timestamp.
        return directory.GetFiles().Select(
                a =>
                {
                    FilePath targetFilePath = (FilePath)a.FullName.GetTargetFilePath();
                    if (targetFilePath == null)
                    {
                        return null;
                    }

                    return new RecentFile()
                    {
                        FileName = targetFilePath.Name,
                        Url = (string)targetFilePath,
                        Source = FileSource.Local,
                        Timestamp = a.LastWriteTime,
                    };
                }
            )
            .WhereNotNull()
            .Where(a => a.Source != FileSource.Local || File.Exists(a.Url))
            .Where(a => _desktopFileTypesTools.IsFileSupported(a.FileName.ToString()))
            .OrderByDescending(f => f.Timestamp)
            .Take(RecentFilesList.Limit)
            .ToList();
    }

    public void ClearLocalStorage()
    {
        _recentFilesLocalStorage.Clear();
        DataUpdated?.Invoke(this, EventArgs.Empty);
    }

    public void Add(List<RecentFile> filePaths)
    {
        // Storage is written before the event fires, and Add resets the storage cache. A handler
        // that calls GetFromLocalStorage therefore sees the new entries.
        _recentFilesLocalStorage.Add(filePaths);
        DataUpdated?.Invoke(this, EventArgs.Empty);
    }
}
