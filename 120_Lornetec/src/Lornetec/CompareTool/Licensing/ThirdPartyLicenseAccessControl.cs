using Lornetec.Licensing.Validation;
using Lornetec.ThirdParty.License;

namespace Lornetec.CompareTool.Licensing
{
    /// <summary>
    /// Maps the cached license onto Compare Tool's third-party access
    /// gate. Apryse and Tungsten need a valid Pro license; the Aspose
    /// converters are always available.
    /// </summary>
    public class ThirdPartyLicenseAccessControl : IThirdPartyLicenseAccessControl
    {
        public ThirdPartyLicenseAccessControl(IOfflineLicenseValidator validator)
        {
            _validator = validator;
        }

        private readonly IOfflineLicenseValidator _validator;

        private bool HasPro()
        {
            // Validates on every call rather than caching, so a license change is seen at the next
            // check.
            var snapshot = _validator.Validate();
            // Both conditions are required: an expired or invalid Pro license, or a valid Standard
            // one, gives false.
            return snapshot.Status == LicenseStatus.Valid
                   && snapshot.Tier == LicenseTier.Pro;
        }

        public bool CanUseAsposeCellsLicense() => true;
        public bool CanUseAsposeWordsLicense() => true;
        public bool CanUseAsposeSlidesLicense() => true;

        /// <summary>
        /// Apryse and Tungsten are the only gated libraries; each check runs a fresh validation.
        /// </summary>
        public bool CanUseApryseLicense() => HasPro();
        public bool CanUseTungstenLicense() => HasPro();
    }
}
