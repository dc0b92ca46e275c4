/*
 * Keeps a dirty flag for one licence file, set by a FileSystemWatcher on its directory that is
 * filtered to the file's name, so a caching store can skip rereading until something changes. The
 * flag starts set, so the first IsDirty check reports true; the caller clears it with MarkClean
 * after reading, and any create, change, delete or rename event sets it again. A watcher error
 * sets a separate failed flag that MarkClean never clears, so IsDirty stays true from then on.
 * TryCreate returns null, rather than throwing, when the watcher cannot be set up.
 */
using System;
using System.IO;

namespace Lornetec.Licensing.Store
{
    /// <summary>
    /// Watches the licence file and reports whether it may have changed since it was
    /// last read. Once the watcher fails, the file counts as changed for good.
    /// </summary>
    internal sealed class LicenseFileTracker : ILicenseFileTracker
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LicenseFileTracker));

        private readonly FileSystemWatcher _watcher;
        /// <summary>
        /// Both flags are volatile because watcher events arrive on thread-pool threads while the
        /// store reads them on its own.
        /// </summary>
        private volatile bool _dirty = true;
        private volatile bool _failed;

        private LicenseFileTracker(string path)
        {
            _watcher = new FileSystemWatcher(
                Path.GetDirectoryName(Path.GetFullPath(path)),
                Path.GetFileName(path))
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size
                             | NotifyFilters.LastWrite | NotifyFilters.CreationTime
            };
            _watcher.Changed += OnFileEvent;
            _watcher.Created += OnFileEvent;
            _watcher.Deleted += OnFileEvent;
            _watcher.Renamed += OnFileRenamed;
            _watcher.Error += OnWatcherError;
            // Raising is switched on only after every handler is attached, so no event can fire
            // before a handler is there to mark the file dirty.
            _watcher.EnableRaisingEvents = true;
        }

        public static LicenseFileTracker TryCreate(string path)
        {
            try
            {
                return new LicenseFileTracker(path);
            }
            catch (Exception ex)
            {
                Log.Warn($"Cannot watch the license file at [{path}]; it will be read on every load.", ex);
                return null;
            }
        }

        public bool IsDirty => _dirty || _failed;

        public void MarkClean()
        {
            _dirty = false;
        }

        // Called from the watcher's Error handler.
        internal void Fail(Exception ex)
        {
            // Repeated watcher errors return here, so only the first one is logged.
            if (_failed)
            {
                return;
            }

            _failed = true;
            Log.Warn("Stopped watching the license file; it will be read on every load.", ex);
        }

        public void Dispose()
        {
            _watcher.Dispose();
        }

        private void OnFileEvent(object sender, FileSystemEventArgs e)
        {
            _dirty = true;
        }

        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            _dirty = true;
        }

        private void OnWatcherError(object sender, ErrorEventArgs e)
        {
            Fail(e.GetException());
        }
    }
}
