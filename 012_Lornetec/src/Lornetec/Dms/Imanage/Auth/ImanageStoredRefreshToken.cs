using System;

namespace Lornetec.Dms.Imanage.Auth
{
	/// <summary>
	/// Represents the stored refresh token and its metadata.
	/// </summary>
	public sealed class ImanageStoredRefreshToken
	{
		/// <summary>
		/// Gets the stored refresh token value.
		/// </summary>
		public required string RefreshToken { get; init; }

		/// <summary>
		/// Gets the timestamp when this token was saved.
		/// </summary>
		public required DateTimeOffset SavedAtUtc { get; init; }
	}
}
