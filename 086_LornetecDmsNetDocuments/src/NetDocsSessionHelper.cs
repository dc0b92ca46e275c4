using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetDocuments.Api;
using Lornetec.Dms.NetDocuments.Models;

namespace Lornetec.Dms.NetDocuments
{
    public static class NetDocsSessionHelper
    {
        /// <summary>
        /// Logs in via <see cref="INetDocsSession.Login"/> and returns the
        /// NetDocuments access token. Throws <see cref="Lornetec.Dms.InputFile.InputFileException"/>
        /// when login does not surface a token.
        /// </summary>
        public static string RequireAccessToken(this INetDocsSession session)
        {
            // Login may return without a token, for example after a declined sign-in window, so
            // the token is checked afterwards.
            session.Login();
            var accessToken = session.AccessToken;

            // Only null is rejected here; an empty token is returned as it is.
            if (accessToken is null)
            {
                throw new InputFileException(
                    "Could not log in to NetDocuments. Please ensure that your credentials are up to date.");
            }

            return accessToken;
        }
        
        /// <summary>
        /// Initializes the session without logging in; the region still comes from the current
        /// authorization context.
        /// </summary>
        public static string ApplicationUrl(this INetDocsSession session)
        {
            session.Initialize();
            var region = session.Region ?? throw new InputFileException("Unknown NetDocuments region.");

            return NetDocumentApiRegionProvider.Regions[region].ApplicationUrl;
        }
    }
}
