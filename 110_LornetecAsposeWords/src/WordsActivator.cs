/*
 * Sets the Aspose.Words licence from the repository's stream once per WordsActivator instance, on
 * the first Activate call. Later calls only read the cached Lazy value.
 */
using System;
using Lornetec.ThirdParty.License;
using Aspose.Words;

namespace Lornetec.Aspose.Words
{
    public class WordsActivator
    {
        /// <summary>
        /// In the default Lazy mode the factory runs on one thread only, and a thrown exception is
        /// cached and rethrown on every later Activate.
        /// </summary>
        private readonly Lazy<bool> licenceActivation;

        public WordsActivator(LicenseRepository licenseRepository)
        {
            this.licenceActivation = new Lazy<bool>(() => ActivateImpl(licenseRepository));
        }

        public void Activate()
        {
            _ = this.licenceActivation.Value;
        }

        private static bool ActivateImpl(LicenseRepository licenseRepository)
        {
            using (var stream = licenseRepository.GetWordsLicense())
            {
                var license = new License();
                license.SetLicense(stream);
                return true;
            }
        }
    }
}
