/*
 * Checks a blob against a hex-encoded signature by passing both, with the injected RSA key
 * provider, to LicenseUtils.Verify.
 */
namespace Lornetec.Licensing
{
	public class EncryptionWrapper : IEncryptionWrapper
	{
		private readonly IRsaProvider rsaProvider;

		public EncryptionWrapper(IRsaProvider rsaProvider)
		{
			this.rsaProvider = rsaProvider;
		}

		public bool Verify(byte[] blob, string signatureToVerify)
		{
			return LicenseUtils.Verify(blob, signatureToVerify, rsaProvider);
		}
	}
}
