using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Dms.Imanage.Auth {
    //The goal is -> Gives the app the current access token without the caller needing to:
    // check expiry
    // check in-memory vs persistent storage
    // refresh tokens
    public interface IImanageTokenManager {
        /// <summary>
        /// Sync variant; the async one is preferred from UI threads.
        /// </summary>
        ImanageResponse<string> GetValidAccessToken(string endpointUrl, string clientId);

        /// <summary>Async variant - render-thread safe (B22). Callers (zero-click UI) use this.</summary>
        Task<ImanageResponse<string>> GetValidAccessTokenAsync(
            string endpointUrl,
            string clientId,
            CancellationToken ct = default);

        /// <summary>
        /// Token state is keyed by both endpoint and client id.
        /// </summary>
        void SetTokenBundle(string endpointUrl, string clientId, ImanageTokenBundle bundle);
        /// <summary>
        /// Clears token state for this pair only, so the next request needs a new login or refresh.
        /// </summary>
        void ClearTokenState(string endpointUrl, string clientId);
    }
}
