/*
 * Implements IEncryptionWrapper by delegating signature checks to LicenseUtils.Verify.
 */
namespace Lornetec.Licensing.v2
{
    public class EncryptionWrapper : IEncryptionWrapper
    {
        public bool Verify(byte[] blob, string signatureToVerify)
        {
            return LicenseUtils.Verify(blob, signatureToVerify);
        }
    }
}
