/*
 * Each call builds a new RSA instance from LicenseUtils' XML key string; the caller owns it and
 * must dispose it.
 */
using System.Security.Cryptography;

namespace Lornetec.Licensing.Desktop
{
    public class FrameworkRsaProvider : IRsaProvider
    {
        public RSA GetPssSignerV2()
        {
            var rsa = RSA.Create();
            rsa.FromXmlString(LicenseUtils.RsaPublicKey);
            return rsa;
        }
    }
}
