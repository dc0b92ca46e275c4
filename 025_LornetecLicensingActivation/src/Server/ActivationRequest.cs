/*
 * JSON body for an activation call: version, product key and system id. The JsonProperty
 * attributes fix the wire names, so renaming the C# properties leaves the JSON unchanged.
 */
using Newtonsoft.Json;

namespace Lornetec.Licensing.Activation.Server;

internal sealed class ActivationRequest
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
