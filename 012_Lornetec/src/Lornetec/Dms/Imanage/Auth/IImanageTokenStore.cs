using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Dms.Imanage.Auth {
    /// <summary>
    /// Persists refresh tokens per endpoint and client id pair.
    /// </summary>
    public interface IImanageTokenStore {
        // Returns true if Session.ini exists, is readable, and has all required fields
        bool TryGetRefreshToken(string endpointUrl, string clientId, [MaybeNullWhen(false)] out ImanageStoredRefreshToken token);

        // Overwrites the entire Session.ini for this endpoint+clientId
        void SaveRefreshToken(string endpointUrl, string clientId, string refreshToken);

        // Deletes Session.ini if it exists
        void RemoveRefreshToken(string endpointUrl, string clientId);
    }
}
