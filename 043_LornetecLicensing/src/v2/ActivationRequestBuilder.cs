/*
 * Builds a version 2 activation request by pairing the product key and product name with the
 * current machine's system id from ILicenseSystemInfoGenerator.
 */
using System.Security.Cryptography;

namespace Lornetec.Licensing.v2
{
    public class ActivationRequestBuilder
    {
        private readonly ILicenseSystemInfoGenerator _licenseSystemInfoGenerator;

        public ActivationRequestBuilder(ILicenseSystemInfoGenerator licenseSystemInfoGenerator)
        {
            _licenseSystemInfoGenerator = licenseSystemInfoGenerator;
        }
        
        /// <summary>
        /// ActivateProductKey passes its productId as appName here.
        /// </summary>
        public ActivationRequest BuildForVersion2(string productKey, string appName) {
            var systemId = _licenseSystemInfoGenerator.GetSystemId();
            return new ActivationRequest(productKey, 2, systemId, appName);
        }
    }
}
