using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Dms.Imanage.Auth
{
	/// <summary>
	/// Central orchestrator for iManage access-token lifecycle.
	/// Manages token retrieval, refresh, and caching.
	/// </summary>
	internal sealed class ImanageTokenManager : IImanageTokenManager
	{
		/// <summary>
		/// Tokens count as expired two minutes early. A token expiring at 10:01 is no longer
		/// returned from 09:59.
		/// </summary>
		private static readonly TimeSpan ExpiryBuffer = TimeSpan.FromMinutes(2);

		private readonly IImanageTokenStore m_tokenStore;
		private readonly IImanageOAuthClient m_oauthClient;
		private readonly ConcurrentDictionary<string, CachedAccessToken> m_accessTokenCache =
			new ConcurrentDictionary<string, CachedAccessToken>();
		private readonly ConcurrentDictionary<string, SemaphoreSlim> m_refreshGates =
			new ConcurrentDictionary<string, SemaphoreSlim>();

		/// <summary>
		/// Initializes a new instance of <see cref="ImanageTokenManager"/>.
		/// </summary>
		public ImanageTokenManager(IImanageTokenStore tokenStore, IImanageOAuthClient oauthClient)
		{
			m_tokenStore = tokenStore;
			m_oauthClient = oauthClient;
		}

		/// <summary>
		/// Synchronously returns a valid access token for the given endpoint and client.
		/// Automatically refreshes if expired.
		/// </summary>
		public ImanageResponse<string> GetValidAccessToken(string endpointUrl, string clientId)
		{
			// The async work runs on the thread pool, so blocking here does not wait on the
			// caller's synchronization context.
			return Task.Run(() => GetValidAccessTokenAsync(endpointUrl, clientId)).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Returns a valid access token for the given endpoint and client.
		/// Automatically refreshes if expired.
		/// </summary>
		public async Task<ImanageResponse<string>> GetValidAccessTokenAsync(
			string endpointUrl,
			string clientId,
			CancellationToken ct = default)
		{
			string cacheKey = NormalizeKey(endpointUrl, clientId);

			if (TryGetCachedValidToken(cacheKey, out string token))
			{
				return ImanageResponse.Success(token);
			}

			// There is one gate per normalized key, and it is never removed. Refreshes for the
			// same server and client run one at a time, while other keys proceed independently.
			SemaphoreSlim gate = m_refreshGates.GetOrAdd(cacheKey, static _ => new SemaphoreSlim(1, 1));
			await gate.WaitAsync(ct).ConfigureAwait(false);

			try
			{
				// Check again: another caller may have refreshed while this one waited on the
				// gate.
				if (TryGetCachedValidToken(cacheKey, out token))
				{
					return ImanageResponse.Success(token);
				}

				if (!m_tokenStore.TryGetRefreshToken(endpointUrl, clientId, out ImanageStoredRefreshToken? storedRefreshToken))
				{
					return ImanageResponse.Failure<string>("No refresh token available. Interactive login is required.");
				}

				// The refresh uses CancellationToken.None, so once started it completes and its
				// tokens are stored even if ct is cancelled. ct only cancels the wait for the
				// gate.
				ImanageResponse<ImanageTokenBundle> refreshResult =
					await m_oauthClient.RefreshAccessTokenAsync(
						endpointUrl,
						clientId,
						storedRefreshToken.RefreshToken,
						CancellationToken.None).ConfigureAwait(false);

				if (refreshResult is ImanageSuccess<ImanageTokenBundle> successResult)
				{
					SetTokenBundle(endpointUrl, clientId, successResult.Result);
					return ImanageResponse.Success(successResult.Result.AccessToken);
				}

				// Refresh token may have been revoked or expired — clear stale state
				// so the caller knows interactive login is needed.
				if (refreshResult is ImanageFailure<ImanageTokenBundle> tokenFailure &&
					IndicatesInvalidRefreshToken(tokenFailure.ErrorMessage))
				{
					// The stored refresh token is only dropped for messages that look like a
					// rejected token. Other failures keep it so a later call can retry.
					ClearTokenState(endpointUrl, clientId);
				}

				// A result that is neither success nor failure gets the generic message.
				string errorMessage = (refreshResult as ImanageFailure<ImanageTokenBundle>)?.ErrorMessage
					?? "Could not refresh iManage access token.";
				return ImanageResponse.Failure<string>(errorMessage);
			}
			finally
			{
				gate.Release();
			}
		}

		/// <summary>
		/// Stores a token bundle (typically from interactive login) and optionally persists the refresh token.
		/// </summary>
		public void SetTokenBundle(string endpointUrl, string clientId, ImanageTokenBundle bundle)
		{
			string key = NormalizeKey(endpointUrl, clientId);
			m_accessTokenCache[key] = new CachedAccessToken
			{
				AccessToken = bundle.AccessToken,
				ExpiresAtUtc = bundle.AccessTokenExpiresAtUtc,
			};

			// A bundle without a refresh token keeps the one already stored.
			if (!string.IsNullOrWhiteSpace(bundle.RefreshToken))
			{
				m_tokenStore.SaveRefreshToken(endpointUrl, clientId, bundle.RefreshToken);
			}
		}

		/// <summary>
		/// Clears cached access token and removes stored refresh token.
		/// </summary>
		public void ClearTokenState(string endpointUrl, string clientId)
		{
			string key = NormalizeKey(endpointUrl, clientId);
			m_accessTokenCache.TryRemove(key, out _);
			m_tokenStore.RemoveRefreshToken(endpointUrl, clientId);
		}

		private bool TryGetCachedValidToken(string key, out string accessToken)
		{
			accessToken = string.Empty;
			if (!m_accessTokenCache.TryGetValue(key, out CachedAccessToken? cached))
			{
				return false;
			}

			if (cached.ExpiresAtUtc <= DateTimeOffset.UtcNow.Add(ExpiryBuffer))
			{
				return false;
			}

			accessToken = cached.AccessToken;
			return true;
		}

		/// <summary>
		/// This is a case-insensitive substring match, so "Unauthorized" anywhere in the message
		/// counts.
		/// </summary>
		private static bool IndicatesInvalidRefreshToken(string errorMessage)
		{
			return errorMessage.Contains("invalid_grant", StringComparison.OrdinalIgnoreCase) ||
				   errorMessage.Contains("invalid token", StringComparison.OrdinalIgnoreCase) ||
				   errorMessage.Contains("unauthorized", StringComparison.OrdinalIgnoreCase);
		}

		private static string NormalizeKey(string endpointUrl, string clientId)
		{
			return ImanageTokenKey.Normalize(endpointUrl, clientId);
		}

		private sealed class CachedAccessToken
		{
			public required string AccessToken { get; init; }
			public required DateTimeOffset ExpiresAtUtc { get; init; }
		}
	}
}
