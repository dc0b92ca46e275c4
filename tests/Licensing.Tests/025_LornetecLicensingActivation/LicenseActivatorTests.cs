/*
 * Runs the licence activator as its own modules build it, replacing the host-side pieces: licence
 * path, signature check, fingerprint provider, product config, settings, product key reader and
 * HTTP client. With the server refusing every connection and the signature check refusing every
 * signature, the tests cover failures: activating, renewing with a stored key but no licence file,
 * and renewing with a damaged licence file. Each expects nothing to be stored and the activator to
 * stay unactivated. The overrides must be registered after the modules load and before Start;
 * Dispose releases the container before the server and the directory.
 */
extern alias activation;
using LicenseServer.StandIn;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using Lornetec.Ioc;
using Xunit;

namespace Lornetec.Licensing.Tests
{
    using activation::Lornetec.Licensing.Activation;
    using activation::Lornetec.Licensing.Activation.Activator;
    using activation::Lornetec.Licensing.Activation.ProductKeys;
    using IActivationHttpClientProvider = activation::Lornetec.Licensing.Activation.Server.IHttpClientProvider;

    /// <summary>
    /// The activator wired by its own modules, talking to the refusing licence-server stand-in.
    /// </summary>
    public sealed class LicenseActivatorTests : IDisposable
    {
        /// <summary>
        /// Sent as the product key, and also the value renewal must report back as the key it could
        /// not send.
        /// </summary>
        private const string NotAKey = "NOT-A-PRODUCT-KEY";

        private readonly RefusingLicenseServer _server = new RefusingLicenseServer();
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "lornetec-activation-tests-" + Guid.NewGuid().ToString("N"));
        private readonly InMemoryActivationSettings _settings = new InMemoryActivationSettings();
        private readonly IocContainer _container = new IocContainer();

        public LicenseActivatorTests()
        {
            Directory.CreateDirectory(_directory);
            // Autofac resolves the last registration for a service, so the instances registered
            // after this line win over any the modules add.
            _container.Load(new LicenseValidationModule(), new LicenseActivationModule());
            _container.Builder.RegisterInstance(new FixedLicensePath(LicensePath)).As<Store.IPersistentLicensePathProvider>();
            // Every signature is refused, so no licence file read here can pass verification.
            _container.Builder.RegisterInstance(new RefusingSignatureCheck()).As<Validation.IEncryptionWrapper>();
            _container.Builder.RegisterType<Validation.DesktopSystemFingerprintProvider>().As<Validation.ISystemFingerprintProvider>();
            // Only the exact name lornetec-compare counts as a valid product.
            _container.Builder.RegisterInstance(new Validation.OfflineLicenseValidatorConfig { IsValidProduct = name => name == "lornetec-compare" });
            _container.Builder.RegisterInstance(new LicenseActivatorConfig());
            _container.Builder.RegisterInstance(_settings).As<ILicenseActivationSettings>();
            // The reader takes the activated key from the in-memory settings, so a test that sets
            // it there changes what renewal tries.
            _container.Builder.RegisterInstance(new ProductKeyReader(
                    new ProductKeyReaderConfig { GetActivatedProductKeyFunc = _settings.GetActivatedProductKey },
                    new NoPolicyKeys()))
                .As<IProductKeyReader>();
            // Registered last, so it replaces the module's proxy-using client provider.
            _container.Builder.RegisterInstance(new StandInClientProvider(_server)).As<IActivationHttpClientProvider>();
            // All registrations above must be in place before this call; the tests resolve only
            // after it.
            _container.Start();
        }

        private string LicensePath => Path.Combine(_directory, "license.json");

        [Fact]
        public async Task Activate_AgainstRefusingServer_ReturnsCouldNotConnectAndStoresNothing()
        {
            var activator = _container.Get<ILicenseActivator>();

            var response = await activator.Activate(NotAKey);

            Assert.False(response.IsSuccess);
            Assert.Equal(ActivationErrorType.CouldNotConnect, response.ErrorType);
            // A connection failure is not treated as the server turning the key down.
            Assert.False(response.IsDefinitiveRefusal);
            Assert.False(string.IsNullOrWhiteSpace(response.FriendlyErrorMessage));
            Assert.True(_server.Connections > 0);
            Assert.False(_container.Get<LicenseActivator>().Activated);
            Assert.False(File.Exists(LicensePath));
            // A failed activation leaves the key origin at None.
            Assert.Equal(ProductKeyOrigin.None, _settings.GetActivationKeyOrigin());
        }

        [Fact]
        public async Task RenewIfDue_WithoutLicence_TriesStoredKeyAndReportsServerUnreachable()
        {
            // Renewal reads this key through the product key reader registered in the constructor.
            _settings.SetActivatedProductKey(NotAKey);
            var activator = _container.Get<ILicenseActivator>();

            var result = await activator.RenewIfDue(LicenseRenewalTrigger.ManualRefresh);

            Assert.Equal(LicenseRenewalOutcome.NoCachedLicense, result.Outcome);
            Assert.False(result.KeyAttempt.Succeeded);
            // The stored key comes back as the one that could not be sent because the server was
            // unreachable.
            Assert.Equal(NotAKey, result.KeyAttempt.UnreachableKey);
            Assert.True(result.ServerUnreachable);
            Assert.False(File.Exists(LicensePath));
        }

        [Fact]
        public async Task RenewIfDue_WithDamagedLicence_ReportsNoCachedLicenseAndStaysUnlicensed()
        {
            // Truncated JSON: the object is never closed, so it cannot be parsed.
            File.WriteAllText(LicensePath, "{ \"product_name\": \"lornetec-compare\", ");
            var activator = _container.Get<LicenseActivator>();

            var result = await activator.RenewIfDue(LicenseRenewalTrigger.Startup);

            // A licence that cannot be read is reported the same as no licence at all.
            Assert.Equal(LicenseRenewalOutcome.NoCachedLicense, result.Outcome);
            Assert.False(activator.Activated);
        }

        public void Dispose()
        {
            // Disposed before the server that its HTTP client provider draws clients from.
            _container.Dispose();
            _server.Dispose();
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
