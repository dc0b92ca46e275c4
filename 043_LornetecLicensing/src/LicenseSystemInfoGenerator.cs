/*
 * Turns fingerprint strings into a system id. They are joined with "|", encoded as UTF-16, hashed
 * with SHA-256 and written as 64 uppercase hex characters.
 */
using System.Security.Cryptography;

namespace Lornetec.Licensing
{
	public class LicenseSystemInfoGenerator : ILicenseSystemInfoGenerator
	{
		private readonly ISystemFingerprintProvider systemFingerprintProvider;

		public LicenseSystemInfoGenerator(ISystemFingerprintProvider systemFingerprintProvider)
		{
			this.systemFingerprintProvider = systemFingerprintProvider;
		}

		public string GetSystemId()
		{
			return GetSystemIdFor(systemFingerprintProvider.GetPath());
		}

		/// <summary>
		/// Being static, this computes the id for any fingerprint list without going through the
		/// injected provider.
		/// </summary>
		public static string GetSystemIdFor(string[] fingerprints)
		{
			using (var hash = SHA256.Create())
			{
				return LicenseUtils.GetHash(hash, fingerprints, "|");
			}		
		}
	}
}
