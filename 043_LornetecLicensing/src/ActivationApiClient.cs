/*
 * Talks to the licensing service over HTTP to activate a product key and to check whether a cached
 * activation is still current. Both calls serialize a request object to JSON and post it to a
 * fixed route, using a fresh HttpClient from the injected provider and a 15-second timeout. They
 * then map the status code and body to a result. Failures are logged and turned into an error
 * response or an Unreachable result rather than thrown.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Licensing
{
    public class ActivationApiClient
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ActivationApiClient));

        private static readonly Uri ActivationApiBaseUrl = new Uri("https://licensing-server.example/licensing/v2/");

        /// <summary>
        /// The base path ends with a slash, so the relative segment is appended, giving
        /// .../v2/activate; without the slash, the segment would replace v2.
        /// </summary>
        private static readonly Uri ActivationApiActivateRoute = new Uri(ActivationApiBaseUrl, "activate");
        private static readonly Uri ActivationApiValidateRoute = new Uri(ActivationApiBaseUrl, "validate");

        private readonly ActivationRequestBuilder _activationRequestBuilder;
        /// <summary>
        /// Supplies a client per call; both HTTP methods dispose the client they get when they
        /// return.
        /// </summary>
        private readonly IHttpClientProvider __httpClientProvider;

        public ActivationApiClient(ActivationRequestBuilder activationRequestBuilder,
            IHttpClientProvider httpClientProvider)
        {
            _activationRequestBuilder = activationRequestBuilder;
            __httpClientProvider = httpClientProvider;
        }

        /// <summary>
        /// Returns an ActivationResponse holding either the deserialized Activation or an
        /// ActivationErrorResponse; the error's Id is set to could_not_connect for rate limiting
        /// and thrown exceptions, and left null for other server errors.
        /// </summary>
        public async Task<ActivationResponse> ActivateProductKey(string key)
        {
            try
            {
                var activationRequest = _activationRequestBuilder.BuildForVersion2(key);
                var serializedRequest = JsonConvert.SerializeObject(activationRequest);
                using var content = new StringContent(serializedRequest, Encoding.UTF8, "application/json");

                using var httpClient = __httpClientProvider.GetHttpClient();

                // After 15 seconds the token cancels the post, and the resulting cancellation
                // exception is caught below and reported as could_not_connect.
                using var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                using var responseMessage = await httpClient.PostAsync(ActivationApiActivateRoute, content, cancellationTokenSource.Token).ConfigureAwait(false);
                // Both 200 and 201 count as success; a body that deserializes to null throws, and
                // the general catch turns that into an error response.
                if (responseMessage.StatusCode == HttpStatusCode.OK || responseMessage.StatusCode == HttpStatusCode.Created)
                {
                    var result = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var activation = JsonConvert.DeserializeObject<Activation>(result) ?? throw new InvalidOperationException("Activation response did not deserialize.");
                    return new ActivationResponse(activation);
                }
                else if (new[] { HttpStatusCode.BadRequest, HttpStatusCode.Forbidden, HttpStatusCode.NotFound }.Contains(responseMessage.StatusCode))
                {
                    _log.Error($"Activation failed due to {responseMessage.StatusCode}");
                    var result = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var errorResponse = JsonConvert.DeserializeObject<ActivationErrorResponse>(result) ??
                                        new ActivationErrorResponse { Message = "Empty error response." };
                    return new ActivationResponse(errorResponse);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    _log.Error("Activation failed due to Rate limited.");
                    return new ActivationResponse(new ActivationErrorResponse { Message = "Rate limited.", Id = "could_not_connect" });
                }
                else if (responseMessage.StatusCode == HttpStatusCode.InternalServerError)
                {
                    _log.Error("Activation failed due to Internal server error.");
                    return new ActivationResponse(new ActivationErrorResponse { Message = "Internal server error." });
                }
                else
                {
                    return new ActivationResponse(new ActivationErrorResponse { Message = "Unknown error." });
                }
            }
            catch (WebException we)
            {
                var message = $"Error when trying to validate the license: got: {we.Response}, {we.Status}. ({we})";
                _log.Error(message);
                var errorResponse = new ActivationErrorResponse
                {
                    Message = message,
                    Id = "could_not_connect"
                };

                return new ActivationResponse(errorResponse);
            }
            catch (Exception e)
            {
                var message = $"Error when trying to validate the license: {e}";
                _log.Error(message);
                var errorResponse = new ActivationErrorResponse
                {
                    Message = message,
                    Id = "could_not_connect"
                };
                return new ActivationResponse(errorResponse);
            }
        }

        /// <summary>
        /// Maps the service's answer to three outcomes: Current when the body's current flag is
        /// true, Stale when it is false, and Unreachable for any non-200 status, a missing flag or
        /// any exception.
        /// </summary>
        public virtual async Task<ValidateLicenseResult> ValidateCachedActivation(Activation activation)
        {
            try
            {
                var activationRequest = ValidateActivationRequest.FromActivation(activation);
                var serializedRequest = JsonConvert.SerializeObject(activationRequest);
                using var content = new StringContent(serializedRequest, Encoding.UTF8, "application/json");

                using var httpClient = __httpClientProvider.GetHttpClient();

                using var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                using var responseMessage = await httpClient.PostAsync(ActivationApiValidateRoute, content, cancellationTokenSource.Token).ConfigureAwait(false);

                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    _log.Error($"License validation unreachable due to {responseMessage.StatusCode}");
                    return ValidateLicenseResult.Unreachable;
                }
                else
                {
                    var result = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Current is read as a nullable bool, so an empty body or one without the flag
                    // yields null instead of defaulting to false.
                    var response = JsonConvert.DeserializeObject<ValidateActivationResponse>(result)?.Current;
                    if (response is null)
                    {
                        _log.Error("License validation response did not contain a current flag.");
                        return ValidateLicenseResult.Unreachable;
                    }
                    return response.Value ? ValidateLicenseResult.Current : ValidateLicenseResult.Stale;
                }
            }
            catch (Exception e)
            {
                _log.Error($"Error when trying to validate the cached activation: {e}");
                return ValidateLicenseResult.Unreachable;
            }
        }

        public bool Deactivate(Activation activation)
        {
            return true;
        }
    }
}
