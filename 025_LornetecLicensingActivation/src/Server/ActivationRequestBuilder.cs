/*
 * Builds activation requests. Each one pairs a product key with the system id that the injected
 * generator returns at call time, and is stamped with protocol version 2.
 */
namespace Lornetec.Licensing.Activation.Server;

internal class ActivationRequestBuilder
{
    private Validation.ILicenseSystemInfoGenerator _licenseSystemInfoGenerator;

    public ActivationRequestBuilder(Validation.ILicenseSystemInfoGenerator licenseSystemInfoGenerator)
    {
        _licenseSystemInfoGenerator = licenseSystemInfoGenerator;
    }

    internal ActivationRequest BuildForVersion2(string productKey)
    {
        string systemId = _licenseSystemInfoGenerator.GetSystemId();
        return new(2, productKey, systemId);
    }
    
}
