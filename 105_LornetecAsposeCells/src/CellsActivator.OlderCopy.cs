using System;
using Lornetec.Ioc;
using Lornetec.ThirdParty.License;

namespace Lornetec.Aspose.Cells
{
    /// <summary>
    /// Applies the production license for Aspose.Cells once, on first activation.
    /// </summary>
    public class CellsActivator
    {
        /// <summary>
        /// The Lazy&lt;bool&gt; default thread-safety mode runs ActivateLicense at most once even
        /// under concurrent Activate calls; if it throws, the exception is cached and rethrown on
        /// every later call.
        /// </summary>
        private readonly Lazy<bool> _activated;


        public CellsActivator(LicenseRepository licenseRepository)
        {
            // Construction does no work, so a missing licence only surfaces on the first
            // conversion.
            _activated = new Lazy<bool>(() => ActivateLicense(licenseRepository));
        }


        public void Activate()
        {
            // the lazyness ensures this happens just once
            _ = _activated.Value;
        }


        private static bool ActivateLicense(LicenseRepository licenseRepository)
        {
            using var licenseStream = licenseRepository.GetCellsLicense();
            var license = new global::Aspose.Cells.License();
            license.SetLicense(licenseStream);
            return true;
        }
    }
}
