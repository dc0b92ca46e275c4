/*
 * Checks a byte blob against a signature string, returning true only when it matches.
 */
namespace Lornetec.Licensing
{
	public interface IEncryptionWrapper
	{
		bool Verify(byte[] blob, string signatureToVerify);
	}
}
