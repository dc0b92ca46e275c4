using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Dms.Imanage.Auth {
    /// <summary>
    /// Performs the OAuth calls against an endpoint; each call needs both the endpoint and the
    /// client id.
    /// </summary>
    public interface IImanageOAuthClient {
        /// <summary>Interactive OAuth login against an already-discovered endpoint.</summary>
        ImanageResponse<ImanageTokenBundle> InteractiveLogin(string endpointUrl, string clientId);

        /// <summary>Silent refresh of an access token.</summary>
        ImanageResponse<ImanageTokenBundle> RefreshAccessToken(
            string endpointUrl,
            string clientId,
            string refreshToken);

        /// <summary>Resolve the current user's display identity from the endpoint and token.</summary>
        string GetUserIdentity(string endpointUrl, string accessToken);

        /// <summary>Async silent refresh - render-thread safe. Used by callers on the hot path.</summary>
        Task<ImanageResponse<ImanageTokenBundle>> RefreshAccessTokenAsync(
            string endpointUrl,
            string clientId,
            string refreshToken,
            CancellationToken ct = default);
    }
}
