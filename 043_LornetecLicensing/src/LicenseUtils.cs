/*
 * Shared licensing helpers: they build byte blobs from field lists, hash them into hex strings,
 * check RSA-PSS SHA-256 signatures, load an RSA public key from XML, compare expiry times and map
 * server error ids. GetSigningBlob is the common join-then-encode step. Signatures use it with
 * UTF-8 and a NUL separator, and GetHash uses it with UTF-16 for system ids.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace Lornetec.Licensing
{
	public static class LicenseUtils
	{
		/// <summary>
		/// Two hex characters make one byte, read in either case. An odd trailing character is
		/// ignored, so "0AFF1" gives {0x0A, 0xFF}. A non-hex pair throws FormatException.
		/// </summary>
		public static byte[] ConvertHexStringToByteArray(string signature)
		{			
            var signatureBytes = new byte[signature.Length/2];

            for (int i = 0; i < signatureBytes.Length; i++)
            {
                signatureBytes[i] = Convert.ToByte(signature.Substring(i*2, 2), 16);
            }

            return signatureBytes;
        }

		/// <summary>
		/// Each hash byte becomes two uppercase hex digits, so SHA-256 gives 64 characters.
		/// </summary>
		private static string GetHashString(HashAlgorithm hashAlgorithm, byte[] buffer)
		{
			var retVal = hashAlgorithm.ComputeHash(buffer);

			var sb = new StringBuilder();
			foreach (byte t in retVal)
			{
				sb.Append(t.ToString("X2", CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}

		public static string GetHash(
			HashAlgorithm hashAlgorithm, string[] fingerprints, string separator = "\0")
		{
			var buffer = GetSigningBlob(fingerprints, Encoding.Unicode, separator);
			return GetHashString(hashAlgorithm, buffer);
		}

		public  static byte[] GetSigningBlob(
			string[] fingerprints, Encoding encoding, string separator = "\0")
		{
			// string.Join treats null elements as empty, so a null field adds nothing between its
			// separators.
			string fpString = string.Join(separator, fingerprints);
			return encoding.GetBytes(fpString);
		}

		public static bool IsActive(DateTime utcNow, DateTime licenseExpiresOn)
		{
			// The comparison is strict, so at exactly the expiry time the license is no longer
			// active.
			return utcNow < licenseExpiresOn;
		}

		/// <summary>
		/// A null response and any unrecognized id both give Other. Ids are matched
		/// case-sensitively.
		/// </summary>
		public static ActivationErrorType ResolveType(this ActivationErrorResponse response)
		{
			return response is null 
				? ActivationErrorType.Other
				: response.Id switch
				{
					"too_many" => ActivationErrorType.TooMany,
					"not_found" => ActivationErrorType.NotFound,
					"could_not_connect" => ActivationErrorType.CouldNotConnect,
					"expired" => ActivationErrorType.Expired,
					"product_mismatch" => ActivationErrorType.ProductMismatch,
					_ => ActivationErrorType.Other
				};
		}

		public static string RsaPublicKey => Properties.Resources.pubkey_v2;

		/// <summary>
		/// Only the Modulus and Exponent children of the root are read, trimmed and Base64-decoded.
		/// An empty string also throws ArgumentNullException.
		/// </summary>
		public static RSA CreateRsaFromPublicKeyXml(string xmlString)
		{
			if (string.IsNullOrEmpty(xmlString))
				throw new ArgumentNullException(nameof(xmlString));

			var doc = new XmlDocument();
			doc.LoadXml(xmlString);

			var modulusNode = doc.DocumentElement?.SelectSingleNode("Modulus");
			var exponentNode = doc.DocumentElement?.SelectSingleNode("Exponent");

			if (modulusNode == null || exponentNode == null)
				throw new CryptographicException("Invalid RSA key XML: missing Modulus or Exponent");

			byte[] modulus = Convert.FromBase64String(modulusNode.InnerText.Trim());
			byte[] exponent = Convert.FromBase64String(exponentNode.InnerText.Trim());

			var rsa = RSA.Create();
			rsa.ImportParameters(new RSAParameters { Modulus = modulus, Exponent = exponent });
			return rsa;
		}

		/// <summary>
		/// The using statement disposes the RSA instance obtained from the provider, so the
		/// provider must return a new instance on every call. The signer must also have used
		/// SHA-256 with PSS padding.
		/// </summary>
		public static bool Verify(byte[] blob, string signatureToVerify, IRsaProvider rsaProvider)
		{
			using RSA cryptoServiceProvider = rsaProvider.GetPssSignerV2();
			byte[] signature = ConvertHexStringToByteArray(signatureToVerify);
			return cryptoServiceProvider.VerifyData(
				blob,
				signature,
				HashAlgorithmName.SHA256,
				RSASignaturePadding.Pss);
		}


		/// <summary>
		/// The input is hashed as UTF-16 bytes, and the result is compared to the expected hex
		/// ignoring case, so "ab12" matches "AB12".
		/// </summary>
		public static bool VerifyHash(HashAlgorithm hashAlgorithm, string input, string hash)
		{
			var buffer = Encoding.Unicode.GetBytes(input);
			string hashOfInput = GetHashString(hashAlgorithm, buffer);
			return StringComparer.OrdinalIgnoreCase.Compare(hashOfInput, hash) == 0;
		}

	}
}
