/*
 * Persists an Activation as UTF-8 JSON at the path from IPersistentLicensePathProvider, and reads
 * it back or deletes it on request; the path is fetched again on every call.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.Licensing.v2
{
    public class LicenseFileManager : ILicenseFileManager
    {
        private readonly ILog _logger;
        private readonly IPersistentLicensePathProvider _persistentLicensePathProvider;

        public LicenseFileManager(IPersistentLicensePathProvider persistentLicensePathProvider)
        {
            _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            _persistentLicensePathProvider = persistentLicensePathProvider;
        }

        public void CreatePersistentInstance(Activation activation)
        {
            string json = JsonConvert.SerializeObject(activation);

            var licenseFile = _persistentLicensePathProvider.Get();
            // Any existing file is removed before writing; write or serialization errors propagate
            // to the caller.
            if (File.Exists(licenseFile))
            {
                File.Delete(licenseFile);
            }
            File.WriteAllText(licenseFile, json, Encoding.UTF8);
        }

        public Activation GetPersistent()
        {
            var licenseFile = _persistentLicensePathProvider.Get();
            // A missing file means no stored activation; malformed JSON throws from the
            // deserializer.
            if (!File.Exists(licenseFile))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<Activation>(File.ReadAllText(licenseFile));
        }

        public void RemovePersistent()
        {
            var licenseFile = _persistentLicensePathProvider.Get();

            try
            {
                // Failures are logged rather than thrown; File.Delete does nothing when the file
                // is absent.
                File.Delete(licenseFile);
            }
            catch (Exception e)
            {
                _logger.Error("Could not remove persistent license", e);
            }   
        }
    }
}
