/*
 * Builds activation requests by pairing a product key with the system id from the injected
 * generator.
 */
using Lornetec.Utilities;

namespace Lornetec.Licensing;

public class ActivationRequestBuilder
{
    private readonly ILicenseSystemInfoGenerator _licenseSystemInfoGenerator;

    public ActivationRequestBuilder(ILicenseSystemInfoGenerator licenseSystemInfoGenerator)
    {
        _licenseSystemInfoGenerator = licenseSystemInfoGenerator;
    }

    /// <summary>
    /// Version is fixed at 2, and the system id is fetched anew on every call.
    /// </summary>
    public ActivationRequest BuildForVersion2(string productKey)
    {
        string systemId = _licenseSystemInfoGenerator.GetSystemId();
        return new ActivationRequest(2, productKey, systemId);
    }
}
