/*
 * Declares a check of a byte blob against a signature string.
 */
namespace Lornetec.Licensing.v2
{
    public interface IEncryptionWrapper
    {
        bool Verify(byte[] blob, string signatureToVerify);
    }
}
