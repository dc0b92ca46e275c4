using System;
using System.Buffers;
using System.Security.Cryptography;
using System.Text;

namespace Lornetec.Dms.Imanage.Auth
{
	/// <summary>
	/// Holds the PKCE (Proof Key for Code Exchange) parameters used during the authorization.
	/// </summary>
	internal sealed class ImanagePkceParameters
	{
		/// <summary>
		/// Gets the PKCE code verifier (random value).
		/// </summary>
		public required string CodeVerifier { get; init; }

		/// <summary>
		/// Gets the PKCE code challenge (derived from verifier: base64url(sha256(verifier))).
		/// </summary>
		public required string CodeChallenge { get; init; }

		/// <summary>
		/// Gets the state value for CSRF protection.
		/// </summary>
		public required string State { get; init; }

		/// <summary>
		/// Gets the nonce value for additional security.
		/// </summary>
		public required string Nonce { get; init; }

		/// <summary>
		/// Generates a new set of PKCE parameters.
		/// </summary>
		public static ImanagePkceParameters Generate()
		{
			// Keep CodeVerifier for the token exchange; only its challenge goes into the authorize
			// link.
			string verifier = GenerateCodeVerifier();
			string challenge = GenerateCodeChallenge(verifier);

			return new ImanagePkceParameters
			{
				CodeVerifier = verifier,
				CodeChallenge = challenge,
				State = Guid.NewGuid().ToString("N"),
				Nonce = Guid.NewGuid().ToString("N"),
			};
		}

		/// <summary>
		/// Builds the authorization URL with the appropriate query parameters.
		/// </summary>
		public string BuildAuthorizeUrl(string endpointUrl, string clientId, string redirectUri)
		{
			string baseUrl = endpointUrl.TrimEnd('/') + "/auth/oauth2/authorize";
			string query =
				"response_type=code" +
				$"&scope={Uri.EscapeDataString("user")}" +
				$"&redirect_uri={Uri.EscapeDataString(redirectUri)}" +
				$"&client_id={Uri.EscapeDataString(clientId)}" +
				$"&state={Uri.EscapeDataString(State)}" +
				$"&code_challenge={Uri.EscapeDataString(CodeChallenge)}" +
				"&code_challenge_method=S256" +
				$"&nonce={Uri.EscapeDataString(Nonce)}";

			return baseUrl + "?" + query;
		}

		private static string GenerateCodeVerifier()
		{
			const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";
			// The verifier is 64 characters drawn from the 66 unreserved characters. PKCE requires
			// 43 to 128 characters from that set.
			return string.Create(64, alphabet, static (span, value) =>
			{
				Span<char> source = stackalloc char[value.Length];
				value.AsSpan().CopyTo(source);
				RandomNumberGenerator.GetItems<char>(source, span);
			});
		}

		private static string GenerateCodeChallenge(string codeVerifier)
		{
			// ASCII encoding is exact here because the verifier contains only characters from the
			// ASCII alphabet.
			byte[] hash = SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier));
			// This is base64url without padding. The 32-byte SHA-256 hash gives 44 base64
			// characters ending in one '=', so the challenge is always 43 characters.
			return Convert.ToBase64String(hash).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}
	}
}
