/*
 * Exercises the desktop licence validator and the activation handler against a server that refuses
 * every connection, so every case tested is a failure path. Each test instance gets its own
 * temporary directory, a fresh refusing server and in-memory settings, and wires a
 * LicenseValidator from an activation client pointed at that server, the activation service, a
 * licence file manager fixed to license.json in the directory, those settings and a config that
 * accepts only lornetec-compare. The tests check that a failed activation leaves no licence file,
 * no Activated flag and no recorded policy. Dispose releases the server and deletes the directory.
 */
using LicenseServer.StandIn;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Lornetec.Licensing.Desktop;
using Xunit;

namespace Lornetec.Licensing.Tests
{
    /// <summary>
    /// The desktop validator and activation handler against the refusing licence-server stand-in.
    /// </summary>
    public sealed class DesktopLicenseValidatorTests : IDisposable
    {
        /// <summary>
        /// Tests read its Connections count to show that a request really was attempted before the
        /// failure was reported.
        /// </summary>
        private readonly RefusingLicenseServer _server = new RefusingLicenseServer();
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no dashes) gives each test instance a directory
        /// of its own, so no two tests share a licence file.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "lornetec-desktop-tests-" + Guid.NewGuid().ToString("N"));
        private readonly RecordingDesktopSettings _settings = new RecordingDesktopSettings();
        private readonly LicenseValidator _validator;

        public DesktopLicenseValidatorTests()
        {
            // The directory must exist up front so the licence path is valid; tests then assert
            // the file inside it was never written.
            Directory.CreateDirectory(_directory);
            var systemInfo = new LicenseSystemInfoGenerator(new DesktopSystemFingerprintProvider());
            // Only the HTTP client provider and the licence path are swapped out; the fingerprint
            // and RSA providers are the desktop ones.
            _validator = new LicenseValidator(
                new ActivationApiClient(new ActivationRequestBuilder(systemInfo), new StandInClientProvider(_server)),
                new ActivationService(systemInfo, new EncryptionWrapper(new FrameworkRsaProvider())),
                new LicenseFileManager(new FixedPath(LicensePath)),
                _settings,
                new LicenseValidatorConfig { IsValidProduct = name => name == "lornetec-compare" });
        }

        private string LicensePath => Path.Combine(_directory, "license.json");

        [Fact]
        public async Task Activate_AgainstRefusingServer_ReturnsCouldNotConnect()
        {
            // The key is not in product-key form, yet the expected error is CouldNotConnect, so
            // the connection failure is what gets reported.
            var response = await _validator.Activate("NOT-A-PRODUCT-KEY");

            Assert.False(response.IsSuccess);
            Assert.Equal(ActivationErrorType.CouldNotConnect, response.ErrorType);
            Assert.False(string.IsNullOrWhiteSpace(response.FriendlyErrorMessage));
            // Connections above zero shows CouldNotConnect follows a real attempt rather than
            // being returned without trying.
            Assert.True(_server.Connections > 0);
            Assert.False(_validator.Activated);
            Assert.False(File.Exists(LicensePath));
            // No policy is recorded because no key was activated.
            Assert.Empty(_settings.PoliciesUsed);
        }

        [Fact]
        public async Task SetActivation_WithoutLicence_IsNoCachedLicense()
        {
            // With no license.json in the directory, a manual refresh is expected to report
            // NoCachedLicense.
            var outcome = await _validator.SetActivation(LicenseCheckTrigger.ManualRefresh);

            Assert.Equal(LicenseCheckOutcome.NoCachedLicense, outcome);
            Assert.False(_validator.Activated);
        }

        [Fact]
        public async Task HandleActivation_StopsAtFirstKeyWhenServerCannotBeReached()
        {
            // Two candidate keys: the stored activated key from the config function, then one
            // LocalMachine policy key.
            var reader = new ProductKeyReader(
                new ProductKeyReaderConfig { GetActivatedProductKeyFunc = () => "not-a-product-key-1" },
                new FixedPolicyKeys(new ProductKeyPair(PolicyType.LocalMachine, "NOT-A-PRODUCT-KEY-2")));
            // Stays null unless OnActivationSuccess fires, which lets the test show that no key
            // succeeded.
            string activatedWith = null;
            var handler = new ActivationHandler(_validator, reader, new ActivationHandlerConfig { OnActivationSuccess = key => activatedWith = key });

            await handler.HandleActivation();

            Assert.Null(activatedWith);
            Assert.False(_validator.Activated);
            // Connection failures end the attempt: the second key is never sent.
            Assert.Equal(1, _server.Connections);
        }

        public void Dispose()
        {
            _server.Dispose();
            // IOException from a directory still in use is swallowed so cleanup does not fail a
            // test.
            try
            {
                Directory.Delete(_directory, recursive: true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Hands the validator clients created by the refusing server, so activation requests go to
        /// it.
        /// </summary>
        private sealed class StandInClientProvider : IHttpClientProvider
        {
            private readonly RefusingLicenseServer _server;

            public StandInClientProvider(RefusingLicenseServer server) => _server = server;

            public HttpClient GetHttpClient() => _server.CreateClient();
        }

        /// <summary>
        /// Pins the licence file to license.json in the test directory.
        /// </summary>
        private sealed class FixedPath : IPersistentLicensePathProvider
        {
            private readonly string _path;

            public FixedPath(string path) => _path = path;

            public string GetPath() => _path;
        }

        /// <summary>
        /// Returns the same pairs whatever product namespace is asked for.
        /// </summary>
        private sealed class FixedPolicyKeys : IProductKeyPolicyReader
        {
            private readonly ProductKeyPair[] _pairs;

            public FixedPolicyKeys(params ProductKeyPair[] pairs) => _pairs = pairs;

            public IEnumerable<ProductKeyPair> ReadPolicyKeys(string productNamespace) => _pairs;
        }

        /// <summary>The host's desktop settings, kept in memory.</summary>
        private sealed class RecordingDesktopSettings : IDesktopSettingsWrapper
        {
            /// <summary>
            /// Trial settings keyed by product id; an unknown id reads as null.
            /// </summary>
            private readonly Dictionary<string, string> _trials = new Dictionary<string, string>();
            private DateTime? _lastValidation;

            /// <summary>
            /// Records each policy passed to ActivationPolicyUsed, in call order, so a test can
            /// assert none was used.
            /// </summary>
            public List<PolicyType> PoliciesUsed { get; } = new List<PolicyType>();

            public string GetTrialSettingForProductId(string productId) => _trials.TryGetValue(productId, out var value) ? value : null;

            public void SetTrialSettingForProductId(string productId, string value) => _trials[productId] = value;

            public void ActivationPolicyUsed(PolicyType policy) => PoliciesUsed.Add(policy);

            public DateTime? GetLastLicenseValidation() => _lastValidation;

            public void SetLastLicenseValidation(DateTime utcNow) => _lastValidation = utcNow;
        }
    }
}
