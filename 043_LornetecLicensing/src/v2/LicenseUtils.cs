/*
 * Shared helpers for v2 licensing: mapping server error ids to ActivationErrorType, the expiry
 * test, building byte blobs from string fields, hex hashing, and RSA-PSS signature checks with
 * SHA-256 through BouncyCastle, using a public key loaded as XML from the resources.
 * ActivationService and LicenseSystemInfoGenerator reach these through GetSigningBlob, Verify,
 * GetHash and IsActive.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Lornetec.Licensing.Properties;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace Lornetec.Licensing.v2
{
    public static class LicenseUtils
    {
        /// <summary>
        /// A null response, or an unknown or differently cased Id, maps to Other; matching is
        /// exact.
        /// </summary>
        public static ActivationErrorType ResolveType(this ActivationErrorResponse response)
        {
            // Null response means something went wrong with server, etc.
            if (response == null)
            {
                return ActivationErrorType.Other;
            }

            switch (response.Id)
            {
                case "TOO_MANY":
                    return ActivationErrorType.TooMany;
                case "NOT_FOUND":
                    return ActivationErrorType.NotFound;
                case "COULD_NOT_CONNECT":
                    return ActivationErrorType.CouldNotConnect;
                case "EXPIRED":
                    return ActivationErrorType.Expired;
                default:
                    return ActivationErrorType.Other;
            }
        }

        /// <summary>
        /// Active only strictly before the expiry instant, so equal times count as expired. Neither
        /// value is converted to UTC here.
        /// </summary>
        public static bool IsActive(DateTime utcNow, DateTime licenseExpiresOn)
        {
            DateTime otherDate = licenseExpiresOn;
            return utcNow < otherDate;
        }

        public static PssSigner GetPssSigner()
        {
            var myRsa = new RSACryptoServiceProvider();
            myRsa.FromXmlString(Resources.pubkey_v1);
            var signer = new PssSigner(new RsaEngine(), new Sha256Digest());
            signer.Init(true, DotNetUtilities.GetRsaPublicKey(myRsa));
            return signer;
        }

        public static PssSigner GetPssSignerV2()
        {
            var myRsa = new RSACryptoServiceProvider();
            myRsa.FromXmlString(Resources.pubkey_v2);
            var signer = new PssSigner(new RsaEngine(), new Sha256Digest());
            signer.Init(true, DotNetUtilities.GetRsaPublicKey(myRsa));
            return signer;
        }

        /// <summary>
        /// Feeds the whole blob to the v2 signer, then checks it against the hex-decoded signature.
        /// </summary>
        public static bool Verify(byte[] blob, string signatureToVerify)
        {
            var signer = GetPssSignerV2();
            signer.BlockUpdate(blob, 0, blob.Length);
            var bytesToVerify = ConvertHexStringToByteArray(signatureToVerify);
            return signer.VerifySignature(bytesToVerify);
        }

        /// <summary>
        /// Joins the fields with the separator (NUL by default) and encodes the result; null
        /// entries become empty strings in the join.
        /// </summary>
        public static byte[] GetSigningBlob(string[] fingerprints, Encoding encoding, string separator = "\0")
        {
            var everything = String.Join(separator, fingerprints);
            return encoding.GetBytes(everything);
        }

        public static string GetHash(HashAlgorithm hashAlgorithm, string[] fingerprints, string separator = "\0")
        {
            // Hashing always uses UTF-16 here, while callers of GetSigningBlob choose their own
            // encoding.
            var toHash = GetSigningBlob(fingerprints, Encoding.Unicode, separator: separator);
            return ToHashString(hashAlgorithm, toHash);
        }

        private static string ToHashString(HashAlgorithm hashAlgorithm, byte[] toHash)
        {
            byte[] data = hashAlgorithm.ComputeHash(toHash);

            var sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                // Each byte becomes two lowercase hex digits; for example, 10 gives "0a".
                sBuilder.Append(data[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }

        /// <summary>
        /// Hashes the input as UTF-16 and compares the hex text case-insensitively, so an
        /// upper-case hash string also matches.
        /// </summary>
        public static bool VerifyHash(HashAlgorithm hashAlgorithm, string input, string hash)
        {
            byte[] toHash = Encoding.Unicode.GetBytes(input);
            string hashOfInput = ToHashString(hashAlgorithm, toHash);
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;
            return comparer.Compare(hashOfInput, hash) == 0;
        }

        public static byte[] ConvertHexStringToByteArray(string signature)
        {
            // Each byte takes two hex characters: "0aff" gives { 0x0A, 0xFF }. An odd trailing
            // character is ignored, and non-hex text throws FormatException.
            var data = new byte[signature.Length / 2];
            for (var index = 0; index < data.Length; index++)
            {
                var byteValue = signature.Substring(index * 2, 2);
                data[index] = Convert.ToByte(byteValue, 16);
            }

            return data;
        }
    }
}
