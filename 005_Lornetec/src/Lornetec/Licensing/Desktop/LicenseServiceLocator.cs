/*
 * Holds one process-wide LicenseValidator reference that any code may read or replace; it stays
 * null until assigned.
 */
namespace Lornetec.Licensing.Desktop
{
    public static class LicenseServiceLocator
    {
        private static LicenseValidator? currentLicenseValidator;
        public static LicenseValidator? CurrentLicenseValidator
        {
            get => currentLicenseValidator; set => currentLicenseValidator = value;
        }
    }
}
