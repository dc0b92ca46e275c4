namespace Lornetec.Licensing.Store
{
    public static class FileLicenseStoreFactory
    {
        public static ILicenseStore Create(IPersistentLicensePathProvider pathProvider)
        {
            var fileStore = new FileLicenseStore(pathProvider);
            // Without a watcher, a cache could not tell when the file changed, so the plain store
            // is used and reads the file on every load.
            var tracker = LicenseFileTracker.TryCreate(pathProvider.GetPath());
            return tracker != null ? new CachedFileLicenseStore(fileStore, tracker) : fileStore;
        }

        /// <summary>
        /// A store that reads the file on every load, without a cache.
        /// </summary>
        public static ILicenseStore CreateUncached(IPersistentLicensePathProvider pathProvider)
        {
            return new FileLicenseStore(pathProvider);
        }
    }
}
