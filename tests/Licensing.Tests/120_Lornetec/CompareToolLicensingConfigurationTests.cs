/*
 * Checks the Compare Tool's licensing configuration through the shared offline-validator helpers:
 * product names outside the Compare family get WrongProduct, names inside it get past the product
 * check and are refused on the signature, and the activator config decides which key origins a
 * managed key may replace. Each instance writes license.json into its own temporary directory and
 * deletes it on Dispose.
 */
extern alias activation;
using System;
using System.IO;
using Lornetec.CompareTool.Licensing;
using Lornetec.Licensing.Validation;
using Xunit;

namespace Lornetec.Licensing.Tests
{
    /// <summary>
    /// The Compare Tool's product rule, applied by the offline validator to licences it refuses.
    /// </summary>
    public sealed class CompareToolLicensingConfigurationTests : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "lornetec-comparetool-tests-" + Guid.NewGuid().ToString("N"));

        public CompareToolLicensingConfigurationTests()
        {
            Directory.CreateDirectory(_directory);
        }

        private string LicensePath => Path.Combine(_directory, "license.json");

        [Theory]
        [InlineData("lornetec-sweeper")]
        [InlineData("lornetec-compare-x")]
        public void OfflineValidator_LicenceForOtherProduct_IsWrongProduct(string productName)
        {
            // lornetec-compare-x is expected to fail as well, so the rule is not a prefix match on
            // lornetec-compare.
            File.WriteAllText(LicensePath, OfflineLicenseValidatorTests.UnsignedLicenceFor(productName));
            var validator = OfflineLicenseValidatorTests.CreateValidator(LicensePath, CompareToolLicensingConfiguration.CreateOfflineValidatorConfig());

            var snapshot = validator.Validate();

            Assert.Equal(LicenseStatus.WrongProduct, snapshot.Status);
        }

        [Theory]
        [InlineData("lornetec-compare")]
        [InlineData("LORNETEC-LEGAL")]
        public void OfflineValidator_CompareFamilyLicenceWithoutSignature_IsBadSignature(string productName)
        {
            // The uppercase LORNETEC-LEGAL is expected to pass the product check just like
            // lornetec-compare and reach BadSignature.
            File.WriteAllText(LicensePath, OfflineLicenseValidatorTests.UnsignedLicenceFor(productName));
            var validator = OfflineLicenseValidatorTests.CreateValidator(LicensePath, CompareToolLicensingConfiguration.CreateOfflineValidatorConfig());

            var snapshot = validator.Validate();

            // Past the product check, refused on the signature.
            Assert.Equal(LicenseStatus.BadSignature, snapshot.Status);
        }

        [Fact]
        public void ActivatorConfig_KeepsManualKeyAndLetsManagedKeysReplaceOthers()
        {
            // Of the three origins checked, only Manual is kept when a managed key is available.
            var config = CompareToolLicensingConfiguration.CreateActivatorConfig();

            Assert.False(config.ManagedKeysReplace(activation::Lornetec.Licensing.Activation.ProductKeys.ProductKeyOrigin.Manual));
            Assert.True(config.ManagedKeysReplace(activation::Lornetec.Licensing.Activation.ProductKeys.ProductKeyOrigin.None));
            Assert.True(config.ManagedKeysReplace(activation::Lornetec.Licensing.Activation.ProductKeys.ProductKeyOrigin.LocalMachine));
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(_directory, recursive: true);
            }
            catch (IOException)
            {
            }
        }
    }
}
