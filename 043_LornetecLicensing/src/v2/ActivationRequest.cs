/*
 * Immutable JSON body for the activation endpoint. The constructor captures all four values, and
 * read-only properties expose them under the snake-case names set by the JsonProperty attributes,
 * so renaming a property does not change the wire format.
 */
using Newtonsoft.Json;

namespace Lornetec.Licensing.v2
{
    public class ActivationRequest
    {
        private readonly int _version;
        private readonly string _productName;
        private readonly string _licenseSystemId;
        private readonly string _productKey;

        public ActivationRequest(string productKey, int version, string licenseSystemId, string productName)
        {
            _productName = productName;
            _productKey = productKey;
            _version = version;
            _licenseSystemId = licenseSystemId;
        }

        [JsonProperty("version")]
        public int Version => _version;

        [JsonProperty("product_name")]
        public string ProductName => _productName;

        [JsonProperty("license_systemId")]
        public string LicenseSystemId => _licenseSystemId;

        [JsonProperty("product_key")]
        public string ProductKey => _productKey;
    }
}
