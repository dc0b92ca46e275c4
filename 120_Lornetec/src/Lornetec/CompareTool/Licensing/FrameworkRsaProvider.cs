/*
 * Supplies the RSA instance used for license signature checks: a new RSACng on each call, loaded
 * with the public key from LicenseUtils and owned by the caller.
 */
using System.Security.Cryptography;
using Lornetec.Licensing;

namespace Lornetec.CompareTool.Licensing;

public class FrameworkRsaProvider: IRsaProvider
{
    public RSA GetPssSignerV2()
    {
        RSACng rSACng = new RSACng();
        rSACng.FromXmlString(LicenseUtils.RsaPublicKey);
        return rSACng;
    }
}
