/*
 * Supplies a fixed bearer token for Kiota request authentication: whatever URI is asked about, the
 * string given at construction is returned.
 */
using Microsoft.Kiota.Abstractions.Authentication;

namespace Lornetec.Dms.SharePoint
{
    public class TokenProvider: IAccessTokenProvider
    {
        private readonly string _token;
        private readonly AllowedHostsValidator _allowedHostsValidator;

        public TokenProvider(string token)
        {
            _token = token;
        }

        /// <summary>
        /// The uri, context and cancellation token are ignored, and the returned task is already
        /// complete with the stored token.
        /// </summary>
        public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(_token);
        }

        public AllowedHostsValidator AllowedHostsValidator
        {
            get { return _allowedHostsValidator; }
        }
    }
}
