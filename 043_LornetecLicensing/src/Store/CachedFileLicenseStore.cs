namespace Lornetec.Licensing.Store;

/// <summary>
/// Caches the licence file's text and serves it from the cache unless the file has been
/// written since: then it reloads and caches again. A `Save` always caches what it wrote,
/// so a following `Load` never misses. Serving from the cache also avoids re-reading
/// the file on every call.
/// </summary>
internal sealed class CachedFileLicenseStore : ILicenseStore, IDisposable
{
	private ILicenseStore _backend;
	private ILicenseFileTracker _tracker;

	/// <summary>
	/// Load, Save and Remove share this lock so cache and file change together.
	/// </summary>
	private readonly Lock _mutationLock = new ();

	/// <summary>
	/// Last known text of the file, or null if there is no file (or it has just been removed).
	/// </summary>
	private string _cachedJson;

	public CachedFileLicenseStore( ILicenseStore store, ILicenseFileTracker tracker )
	{
		_backend = store;
		_tracker = tracker;
	}

	public string Load()
	{
		using ( _mutationLock.EnterScope() )
		{
			// Reload only when the file has changed (or was never loaded)
			if ( _cachedJson != null && !_tracker.IsDirty )
				return _cachedJson;

			_cachedJson = null;
			// Marked clean before reading, so a write during the read sets dirty again and forces
			// the next reload.
			_tracker.MarkClean(); // avoid ignoring subsequent changes during load
			_cachedJson = _backend.Load();

			return _cachedJson;
		}
	}

	public void Save( string json )
	{
		// Serialized with Remove so a concurrent delete can't write stale JSON back over a
		// removal.
		using ( _mutationLock.EnterScope() )
		{
			// The file we write is our own expected copy
			_tracker.MarkClean();

			_backend.Save( json );
			// Cached only after the backend save succeeds; on an exception the old cache stays.
			_cachedJson = json;
		}
	}

	public void Remove()
	{
		// See Save above.
		using ( _mutationLock.EnterScope() )
		{
			_backend.Remove();
			// Null makes the next Load go to the backend.
			_cachedJson = null;
		}
	}

	public void Dispose()
	{
		// Only the tracker is disposed; the backend store is not owned here.
		_tracker.Dispose();
	}
}
