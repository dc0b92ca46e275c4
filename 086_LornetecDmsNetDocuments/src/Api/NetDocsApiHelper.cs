/*
 * Sends an HTTP request with the session's access token as a Bearer header. On a 401 Unauthorized
 * response it forces a token refresh and sends a newly built request once more.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using log4net;

namespace Lornetec.Dms.NetDocuments.Api
{
	internal static class NetDocsApiHelper
	{
		static readonly ILog Log = LogManager.GetLogger(typeof(NetDocsApiHelper));

		public static async Task<HttpResponseMessage> ExecuteWithRetryOnUnauthorizedAsync(
			HttpClient httpClient,
			INetDocsSession session,
			Func<HttpRequestMessage> createRequest)
		{
			// The factory runs once per attempt because a sent HttpRequestMessage cannot be sent
			// again, so it must return an equivalent new request each time.
			var request = createRequest();
			request.Headers.Authorization = new AuthenticationHeaderValue(
				"Bearer",
				NetDocsSessionHelper.RequireAccessToken(session));

			var response = await httpClient.SendAsync(request).ConfigureAwait(false);
			if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized)
				return response;

			Log.Warn("Received 401 Unauthorized for NetDocuments request, attempting token refresh");
			// The refresh must come before the token is read again, or the retry would carry the
			// same rejected token.
			session.ForceTokenRefresh();
			response.Dispose();
			request.Dispose();

			request = createRequest();
			request.Headers.Authorization = new AuthenticationHeaderValue(
				"Bearer",
				NetDocsSessionHelper.RequireAccessToken(session));

			// The second response is returned whatever its status, with no further retry, and the
			// caller owns its disposal.
			return await httpClient.SendAsync(request).ConfigureAwait(false);
		}
	}
}
