/*
 * Derives the machine's system id by hashing the fingerprint strings from
 * ISystemFingerprintProvider with SHA-256.
 */
using System.Security.Cryptography;

namespace Lornetec.Licensing.v2
{
    public class LicenseSystemInfoGenerator : ILicenseSystemInfoGenerator
    {
        private readonly ISystemFingerprintProvider _systemFingerprintProvider;

        public LicenseSystemInfoGenerator(ISystemFingerprintProvider systemFingerprintProvider)
        {
            _systemFingerprintProvider = systemFingerprintProvider;
        }

        public string GetSystemId()
        {
            string[] fingerprint = _systemFingerprintProvider.Get();
            return GetSystemIdFor(fingerprint);
        }

        public string GetSystemIdFor(string[] fingerprints)
        {
            using (var sha256 = SHA256.Create())
            {
                // The strings are concatenated without a separator and encoded as UTF-16, giving
                // 64 lowercase hex characters, so { "ab", "c" } and { "a", "bc" } hash alike.
                return LicenseUtils.GetHash(sha256, fingerprints, separator: "");
            }
        }
    }
}
