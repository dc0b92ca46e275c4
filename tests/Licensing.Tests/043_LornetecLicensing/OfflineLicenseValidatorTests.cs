/*
 * Drives the offline licence validator over licence files in a temporary directory and checks the
 * status each one gets: Missing with no file, Malformed for truncated JSON or a missing signature
 * field, WrongProduct when the name fails the config's IsValidProduct, and BadSignature when the
 * product passes but the signature is refused. CreateValidator always wires
 * RefusingSignatureCheck, so no case reaches a valid status. UnsignedLicenceFor and
 * CreateValidator are internal static so the Compare Tool tests reuse them. Two more tests pin the
 * system id: stable across reads and instances, and dependent on both the content and the order of
 * the fingerprint parts.
 */
using System;
using System.IO;
using Lornetec.Licensing.Store;
using Lornetec.Licensing.Validation;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lornetec.Licensing.Tests
{
    using IPersistentLicensePathProvider = Lornetec.Licensing.Store.IPersistentLicensePathProvider;
    using ISystemFingerprintProvider = Lornetec.Licensing.Validation.ISystemFingerprintProvider;
    using DesktopSystemFingerprintProvider = Lornetec.Licensing.Validation.DesktopSystemFingerprintProvider;
    using LicenseSystemInfoGenerator = Lornetec.Licensing.Validation.LicenseSystemInfoGenerator;

    /// <summary>
    /// The offline validator reading licence files it refuses; no test writes a licence that passes.
    /// </summary>
    public sealed class OfflineLicenseValidatorTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives each test instance a directory of its own, so no two tests
        /// share license.json.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "lornetec-offline-tests-" + Guid.NewGuid().ToString("N"));

        public OfflineLicenseValidatorTests()
        {
            Directory.CreateDirectory(_directory);
        }

        private string LicensePath => Path.Combine(_directory, "license.json");

        /// <summary>
        /// The verifier combines the desktop fingerprint generator with the refusing signature
        /// check, and the store reads from the given path.
        /// </summary>
        internal static OfflineLicenseValidator CreateValidator(string licensePath, OfflineLicenseValidatorConfig config)
        {
            var verifier = new ActivationVerifier(
                new LicenseSystemInfoGenerator(new DesktopSystemFingerprintProvider()),
                new RefusingSignatureCheck());
            return new OfflineLicenseValidator(new FileLicenseStore(new FixedPath(licensePath)), verifier, config);
        }

        /// <summary>
        /// A licence body with every signed field present but no real signature, and dates that do
        /// not parse, so no date check can pass either.
        /// </summary>
        internal static string UnsignedLicenceFor(string productName) => new JObject
        {
            ["version"] = 2,
            ["product_name"] = productName,
            ["product_key"] = "NOT-A-PRODUCT-KEY",
            ["license_activatedOn"] = "not-a-date",
            ["license_expiresOn"] = "not-a-date",
            ["license_checkPeriodDays"] = 7,
            ["license_systemId"] = "not-this-machine",
            ["license_activationId"] = "not-an-activation",
            ["license_activationSig"] = "unsigned",
        }.ToString();

        /// <summary>
        /// C# string equality is ordinal and case-sensitive, so only lornetec-compare, spelled
        /// exactly so, passes.
        /// </summary>
        private static OfflineLicenseValidatorConfig CompareOnly() =>
            new OfflineLicenseValidatorConfig { IsValidProduct = name => name == "lornetec-compare" };

        [Fact]
        public void Validate_WithoutLicenceFile_IsMissing()
        {
            var snapshot = CreateValidator(LicensePath, CompareOnly()).Validate();

            Assert.Equal(LicenseStatus.Missing, snapshot.Status);
        }

        [Fact]
        public void Validate_DamagedLicenceFile_IsMalformed()
        {
            // Cut off inside a property name, so the JSON cannot be parsed.
            File.WriteAllText(LicensePath, "{ \"product_name\": \"lornetec-compare\", \"license_");

            var snapshot = CreateValidator(LicensePath, CompareOnly()).Validate();

            Assert.Equal(LicenseStatus.Malformed, snapshot.Status);
            // SignatureVerified stays false when the file cannot be parsed.
            Assert.False(snapshot.SignatureVerified);
        }

        [Fact]
        public void Validate_LicenceWithoutSignatureField_IsMalformed()
        {
            var body = JObject.Parse(UnsignedLicenceFor("lornetec-compare"));
            // Only the signature field is removed; the test expects Malformed here, not
            // BadSignature.
            body.Remove("license_activationSig");
            File.WriteAllText(LicensePath, body.ToString());

            var snapshot = CreateValidator(LicensePath, CompareOnly()).Validate();

            Assert.Equal(LicenseStatus.Malformed, snapshot.Status);
        }

        [Fact]
        public void Validate_UnsignedLicence_IsBadSignature()
        {
            // Every field is present and the product is valid, so the refused signature decides
            // the status.
            File.WriteAllText(LicensePath, UnsignedLicenceFor("lornetec-compare"));

            var snapshot = CreateValidator(LicensePath, CompareOnly()).Validate();

            Assert.Equal(LicenseStatus.BadSignature, snapshot.Status);
            Assert.False(snapshot.SignatureVerified);
        }

        [Fact]
        public void Validate_LicenceForAnotherProduct_IsWrongProduct()
        {
            File.WriteAllText(LicensePath, UnsignedLicenceFor("lornetec-sweeper"));

            // The product name is reported in the snapshot even when it is rejected.
            var snapshot = CreateValidator(LicensePath, CompareOnly()).Validate();

            Assert.Equal(LicenseStatus.WrongProduct, snapshot.Status);
            Assert.Equal("lornetec-sweeper", snapshot.Product);
        }

        [Fact]
        public void Validate_UnconfiguredValidator_AcceptsNoProduct()
        {
            File.WriteAllText(LicensePath, UnsignedLicenceFor("lornetec-compare"));

            // A default config is expected to give WrongProduct even for lornetec-compare, so an
            // unset IsValidProduct matches no product.
            var snapshot = CreateValidator(LicensePath, new OfflineLicenseValidatorConfig()).Validate();

            Assert.Equal(LicenseStatus.WrongProduct, snapshot.Status);
        }

        [Fact]
        public void SystemId_IsStableAcrossReadsAndInstances()
        {
            var provider = new DesktopSystemFingerprintProvider();

            // Two generators over separate provider instances must give the same id.
            var first = new LicenseSystemInfoGenerator(provider).GetSystemId();
            var second = new LicenseSystemInfoGenerator(new DesktopSystemFingerprintProvider()).GetSystemId();

            Assert.False(string.IsNullOrEmpty(first));
            Assert.Equal(first, second);
            // GetSystemIdFor over the provider's GetPath parts must match GetSystemId.
            Assert.Equal(first, LicenseSystemInfoGenerator.GetSystemIdFor(provider.GetPath()));
        }

        [Fact]
        public void SystemId_ChangesWithTheFingerprint()
        {
            var id = LicenseSystemInfoGenerator.GetSystemIdFor(new[] { "machine-a", "user" });

            Assert.Equal(id, LicenseSystemInfoGenerator.GetSystemIdFor(new[] { "machine-a", "user" }));
            // Swapping the two parts changes the id, so their order counts, not just the set of
            // parts.
            Assert.NotEqual(id, LicenseSystemInfoGenerator.GetSystemIdFor(new[] { "user", "machine-a" }));
            // Changing one part's text changes the id.
            Assert.NotEqual(id, LicenseSystemInfoGenerator.GetSystemIdFor(new[] { "machine-b", "user" }));
        }

        public void Dispose()
        {
            try
            {
                // IOException from a directory still in use is swallowed so cleanup does not fail
                // a test.
                Directory.Delete(_directory, recursive: true);
            }
            catch (IOException)
            {
            }
        }

        private sealed class FixedPath : IPersistentLicensePathProvider
        {
            private readonly string _path;

            public FixedPath(string path) => _path = path;

            public string GetPath() => _path;
        }
    }
}
