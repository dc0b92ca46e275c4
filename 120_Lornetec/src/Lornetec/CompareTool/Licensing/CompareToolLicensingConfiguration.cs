extern alias activation;
using Lornetec.ExceptionHandling;
using activation::Lornetec.Licensing.Activation.Activator;
using activation::Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Licensing.Validation;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.Licensing
{
    /// <summary>
    /// Compare-family product policy for offline validation and product-key
    /// activation.
    /// </summary>
    public static class CompareToolLicensingConfiguration
    {
        public static OfflineLicenseValidatorConfig CreateOfflineValidatorConfig()
        {
            return new OfflineLicenseValidatorConfig
            {
                // Compare Tool is Compare-family licensing.
                IsValidProduct = name => !string.IsNullOrEmpty(name) && (
                    name.EqualIgnoringCase("lornetec-compare") ||
                    name.EqualIgnoringCase("lornetec-legal")),
                TierOf = name => ProductInfoHelper.IsProductIdPro(name)
                    ? LicenseTier.Pro
                    : ProductInfoHelper.IsProductIdStandard(name)
                        ? LicenseTier.Standard
                        : LicenseTier.None,
            };
        }

        public static LicenseActivatorConfig CreateActivatorConfig()
        {
            return new LicenseActivatorConfig
            {
                // Per-key: only the front-end (config file) key is
                // suppressed; keys of every other origin keep working.
                ManagedKeysReplace = policyUsed => policyUsed != ProductKeyOrigin.Manual,
            };
        }
    }
}
