using System;
using System.IO;
using log4net;

namespace Lornetec.Licensing
{
    /// <summary>
    /// The licence persisted by the legacy scheme, at the path the legacy path provider gives.
    /// </summary>
    public class LegacyActivationStore
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LegacyActivationStore));

        private readonly ILegacyLicensePathProvider legacyLicensePathProvider;

        public LegacyActivationStore(ILegacyLicensePathProvider legacyLicensePathProvider)
        {
            this.legacyLicensePathProvider = legacyLicensePathProvider;
        }

        /// <summary>
        /// Deletes the persisted legacy licence; a missing file is nothing to do.
        /// </summary>
        public void DestroyPersisted()
        {
            string path = legacyLicensePathProvider.LicensePath;
            if (File.Exists(path))
            {
                File.Delete(path);
                Log.Info("Legacy license file deleted.");
            }
        }
    }
}
