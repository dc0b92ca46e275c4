/*
 * Caches the recent-files list read from the settings store under one key. GetAll loads the list
 * and caches it on first use. Clear and Add write to the store and then drop the cache, so the
 * next GetAll re-reads the store.
 */
using Lornetec.Json;
using Lornetec.LocalStorage;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.Recent;

public class RecentFilesLocalStorage
{
    private const string StoreKey = "Desktop.RecentFiles";

    private readonly SqliteDbFacade _sqliteDbFacade;
    private RecentFilesList _cachedResult;
    private readonly object _lock;
    
    public RecentFilesLocalStorage(SqliteDbFacade sqliteDbFacade)
    {
        _lock = new object();
        _sqliteDbFacade = sqliteDbFacade;
    }

    internal RecentFilesList GetAll()
    {
        if (_cachedResult == null)
        {
            lock (_lock)
            {
                var serializedAsString = _sqliteDbFacade.QuerySettingsStore(StoreKey);
                _cachedResult = RecentFilesList.FromString(serializedAsString);
            }
        }
        return _cachedResult;
    }

    internal void Clear()
    {
        _sqliteDbFacade.UpdateSettingsStore(StoreKey, string.Empty);
        _cachedResult = null;
    }

    internal void Add(IList<RecentFile> newFiles)
    {
        // Stored files that IsAnyOf matches against the new batch are dropped. The new files then
        // go first, so they are not listed twice, and the combined list is cut to
        // RecentFilesList.Limit.
        var notRepeated = GetAll().Files
            .Where(f => !f.IsAnyOf(newFiles));

        var desiredList = RecentFilesList.FromFiles(newFiles.Concat(notRepeated).Take(RecentFilesList.Limit));

        _sqliteDbFacade.UpdateSettingsStore(StoreKey, desiredList.ToJson());
        _cachedResult = null;
    }
}
