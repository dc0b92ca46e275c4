/*
 * Registers the Aspose.Slides license from the repository's stream, once per activator, on the
 * first Activate call.
 */
using System;
using System.IO;
using Lornetec.ThirdParty.License;

namespace Lornetec.Aspose.Slides
{
    public class SlidesActivator
    {
        private readonly Lazy<bool> _registerLicense;

        public SlidesActivator(LicenseRepository licenseRepository)
        {

            // Lazy's default mode runs this once even under concurrent calls, and a thrown
            // exception is cached and rethrown by every later Activate.
            _registerLicense = new Lazy<bool>(() => RegisterSlidesLicense(licenseRepository));
        }

        public void Activate()
        {
            _ = _registerLicense.Value;
        }

        private static bool RegisterSlidesLicense(LicenseRepository licenseRepository)
        {
            using (Stream licenseStream = licenseRepository.GetSlidesLicense())
            {
                License license = new License();
                license.SetLicense(licenseStream);
                return true;
            }
        }
    }
}
