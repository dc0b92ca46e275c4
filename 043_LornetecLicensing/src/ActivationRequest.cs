/*
 * Immutable body of an activation post; the getter-only properties are still serialized by
 * Json.NET under their version, product_key and license_systemId names.
 */
using Newtonsoft.Json;

namespace Lornetec.Licensing
{
    public class ActivationRequest
    {
        public ActivationRequest(int version, string productKey, string licenseSystemId)
        {
            Version = version;
            ProductKey = productKey;
            LicenseSystemId = licenseSystemId;
        }

        [JsonProperty("version")]
        public int Version { get; }

        [JsonProperty("product_key")]
        public string ProductKey { get; }

        [JsonProperty("license_systemId")]
        public string LicenseSystemId { get; }
    }
}
