using System;

namespace Lornetec.Dms.Imanage.Auth
{
	/// <summary>
	/// Represents the complete set of tokens received from the OAuth2 token endpoint.
	/// </summary>
	public sealed class ImanageTokenBundle
	{
		/// <summary>
		/// Gets the access token for API authentication.
		/// </summary>
		public required string AccessToken { get; init; }

		/// <summary>
		/// Gets the refresh token for obtaining new access tokens.
		/// </summary>
		public required string RefreshToken { get; init; }

		/// <summary>
		/// Gets the absolute UTC time when the access token expires.
		/// </summary>
		public required DateTimeOffset AccessTokenExpiresAtUtc { get; init; }
	}
}
