using System;
using System.Security.Cryptography;
using System.Text;
using Lornetec.Dms.Imanage.Config;

namespace Lornetec.Dms.Imanage.Auth
{
	/// <summary>
	/// Helper for normalizing and hashing token cache keys.
	/// </summary>
	public static class ImanageTokenKey
	{
		/// <summary>
		/// Creates a normalized cache key from endpoint URL and client ID.
		/// </summary>
		public static string Normalize(string endpointUrl, string clientId)
		{
			// An endpoint that fails to parse still yields a key, using its trimmed raw text.
			string normalizedEndpoint = EndpointUrl.TryCreate(endpointUrl, out EndpointUrl? normalized)
				? normalized.Canonical
				: endpointUrl.Trim();
			// Both parts are lowercased, so " AbC " and "abc" as client IDs give the same key.
			return normalizedEndpoint.ToLowerInvariant() + "|" + clientId.Trim().ToLowerInvariant();
		}

		/// <summary>
		/// Hashes a (endpointUrl, clientId) pair to a safe file-name-compatible string.
		/// </summary>
		public static string Hash(string endpointUrl, string clientId)
		{
			string normalized = Normalize(endpointUrl, clientId);
			byte[] input = Encoding.UTF8.GetBytes(normalized);
			byte[] hash = SHA256.HashData(input);
			// The result is always 64 uppercase hex characters, which are valid in file names.
			return Convert.ToHexString(hash);
		}
	}
}
