/*
 * Checks a signature string against a byte blob and reports whether it matches.
 */
namespace Lornetec.Licensing.Validation
{
    public interface IEncryptionWrapper
    {
        bool Verify(byte[] blob, string signatureToVerify);
    }
}
