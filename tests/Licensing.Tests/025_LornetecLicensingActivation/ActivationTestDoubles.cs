/*
 * Supplies the host-side dependencies the activation library needs in tests, each implementing one
 * of its interfaces: HTTP clients from the refusing server, a fixed licence path, no policy keys
 * and settings held in memory. The activation types are referenced through the extern alias
 * activation, and IActivationHttpClientProvider keeps that library's IHttpClientProvider apart
 * from the desktop interface of the same name.
 */
extern alias activation;
using LicenseServer.StandIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Lornetec.Licensing.Tests
{
    using activation::Lornetec.Licensing.Activation;
    using activation::Lornetec.Licensing.Activation.Activator;
    using activation::Lornetec.Licensing.Activation.ProductKeys;
    using IActivationHttpClientProvider = activation::Lornetec.Licensing.Activation.Server.IHttpClientProvider;

    // The activator's host-side pieces for tests: the refusing licence-server stand-in as its HTTP client,
    // a fixed licence path, no policy keys and in-memory activation settings.
    internal sealed class StandInClientProvider : IActivationHttpClientProvider
    {
        private readonly RefusingLicenseServer _server;

        public StandInClientProvider(RefusingLicenseServer server) => _server = server;

        /// <summary>
        /// Every call returns a client created by the refusing server.
        /// </summary>
        public HttpClient GetHttpClient() => _server.CreateClient();
    }

    internal sealed class FixedLicensePath : Store.IPersistentLicensePathProvider
    {
        private readonly string _path;

        public FixedLicensePath(string path) => _path = path;

        public string GetPath() => _path;
    }

    /// <summary>No managed (policy) keys: the OS policy stores do not exist here.</summary>
    internal sealed class NoPolicyKeys : IProductKeyPolicyReader
    {
        /// <summary>
        /// Always empty, so no managed key reaches the product key reader.
        /// </summary>
        public IEnumerable<ProductKey> ReadPolicyKeys(string productNamespace) => Enumerable.Empty<ProductKey>();
    }

    /// <summary>The host's activation settings, kept in memory.</summary>
    internal sealed class InMemoryActivationSettings : ILicenseActivationSettings
    {
        private readonly Dictionary<string, string> _trials = new Dictionary<string, string>();
        /// <summary>
        /// Holds default(ProductKeyOrigin) until SaveActivationKeyOrigin is called.
        /// </summary>
        private ProductKeyOrigin _origin;
        /// <summary>
        /// Null until SetActivatedProductKey runs; the activator tests hand GetActivatedProductKey
        /// to the product key reader, so this is the stored key renewal tries.
        /// </summary>
        private string _activatedKey;
        /// <summary>
        /// Null means no validation has been recorded.
        /// </summary>
        private DateTime? _lastValidation;

        public string GetTrialSettingForProductId(string productId) => _trials.TryGetValue(productId, out var value) ? value : null;

        public void SetTrialSettingForProductId(string productId, string value) => _trials[productId] = value;

        public void SaveActivationKeyOrigin(ProductKeyOrigin origin) => _origin = origin;

        public ProductKeyOrigin GetActivationKeyOrigin() => _origin;

        public string GetActivatedProductKey() => _activatedKey;

        public void SetActivatedProductKey(string productKey) => _activatedKey = productKey;

        public DateTime? GetLastLicenseValidation() => _lastValidation;

        public void SetLastLicenseValidation(DateTime utcNow) => _lastValidation = utcNow;
    }
}
