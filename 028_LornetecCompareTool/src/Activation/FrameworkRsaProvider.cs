using System.Security.Cryptography;
using Lornetec.Licensing;

namespace Lornetec.CompareTool.Activation
{
    /// <summary>
    /// IRsaProvider implementation providing default .NET Framework classes for RSA.
    /// </summary>
    public class FrameworkRsaProvider : IRsaProvider
    {
        public RSA GetPssSignerV2()
        {
            var publicRsaCng = new RSACng();
            publicRsaCng.FromXmlString(LicenseUtils.RsaPublicKey);
            return publicRsaCng;
        }
    }
}
