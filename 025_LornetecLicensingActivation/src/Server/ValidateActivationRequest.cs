/*
 * JSON body for re-checking a stored activation. It sends that activation's id, signature and
 * system id under fixed JsonProperty names, plus the protocol version. FromActivation is the only
 * shown way it is built, and it always uses version 2.
 */
using Lornetec.Licensing.Validation;
using Newtonsoft.Json;

namespace Lornetec.Licensing.Activation.Server;

internal sealed class ValidateActivationRequest
{
    public ValidateActivationRequest(int version, string licenseActivationId, string licenseActivationSig, string licenseSystemId)
    {
        Version = version;
        LicenseActivationId = licenseActivationId;
        LicenseActivationSig = licenseActivationSig;
        LicenseSystemId = licenseSystemId;
    }

    [JsonProperty("version")]
    public int Version { get; }
    
    [JsonProperty("license_activationId")]
    public string LicenseActivationId { get; }
    
    [JsonProperty("license_activationSig")]
    public string LicenseActivationSig { get; }
    
    [JsonProperty("license_systemId")]
    public string LicenseSystemId { get; }

    /// <summary>
    /// All three values are copied from the stored activation rather than regenerated, so the
    /// server checks exactly what was saved when the activation was made.
    /// </summary>
    public static ValidateActivationRequest FromActivation(LicenseActivation activation)
    {
        return new ValidateActivationRequest(2, activation.LicenseActivationId, activation.LicenseActivationSig, activation.LicenseSystemId);
    }
}
