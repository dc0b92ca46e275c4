/*
 * Sends a product-key activation request to the license API and turns every outcome into an
 * ActivationResponse instead of throwing. ActivateProductKey builds the request body through
 * ActivationRequestBuilder and posts it as JSON using a client from IHttpClientProvider. It then
 * maps the status code to either a deserialized Activation or an ActivationErrorResponse, whose Id
 * later drives ActivationResponse.ErrorType.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.Licensing.v2
{
    public class ActivationApiClient
    {
        private readonly ILog _logger;
        private readonly ActivationRequestBuilder _activationRequestBuilder;
        private readonly IHttpClientProvider _httpClientProvider;

        public ActivationApiClient(ActivationRequestBuilder activationRequestBuilder, IHttpClientProvider httpClientProvider)
        {
            _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            
            _activationRequestBuilder = activationRequestBuilder;
            _httpClientProvider = httpClientProvider;
        }

        /// <summary>
        /// Returns a success response only for 200 or 201; every other status and every exception
        /// becomes an error response.
        /// </summary>
        public async Task<ActivationResponse> ActivateProductKey(string key, string productId)
        {
            try
            {
                var activationRequest = _activationRequestBuilder.BuildForVersion2(key, productId);
                // Uri resolution replaces the last segment of the base unless the base ends in a
                // slash: a base path ending in /v1/ gives /v1/activate, while one ending in /v1
                // gives /activate.
                var url = new Uri(new Uri(Settings.Settings.LicenseApiBase), "activate");
                var content = new StringContent(JsonConvert.SerializeObject(activationRequest), Encoding.UTF8, "application/json");

                HttpResponseMessage response;
                // The client is disposed right after the post; PostAsync buffers the body by
                // default, so the response content is still readable below.
                using (var httpClient = _httpClientProvider.GetHttpClient())
                {
                    response = await httpClient.PostAsync(url, content);
                }

                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    var activation = JsonConvert.DeserializeObject<Activation>(responseString);

                    return new ActivationResponse(activation);
                }
                else
                {
                    // These three statuses are expected to carry a JSON error body whose Id
                    // selects the error type; a body that fails to deserialize lands in the
                    // general catch.
                    if (new[]
                    {
                        HttpStatusCode.BadRequest,
                        HttpStatusCode.NotFound,
                        HttpStatusCode.Forbidden,
                    }
                        .Contains(response.StatusCode))
                    {
                        _logger.ErrorFormat($"Error validating, response = [{response.StatusCode}].");
                        var responseString = await response.Content.ReadAsStringAsync();
                        var errorResponse = JsonConvert.DeserializeObject<ActivationErrorResponse>(responseString);

                        return new ActivationResponse(errorResponse);
                    }

                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        var message = "We were unable to activate your license key. Please try again.";
                        _logger.ErrorFormat($"Error validating, response = {message}");

                        // No Id is set, so this response and the fallback below both resolve to
                        // ActivationErrorType.Other.
                        return new ActivationResponse(new ActivationErrorResponse
                        {
                            Message = message,
                        });
                    }

                    return new ActivationResponse(new ActivationErrorResponse
                    {
                        Message = "Unknown server error.",
                    });
                }
            }
            catch (WebException exception)
            {
                var response = exception.Response;
                var status = exception.Status;

                var message = $"Error occurred during validation, response = [{response}], status = [{status}], exception = [{exception}].";
                _logger.ErrorFormat(message);

                // Connection failures are tagged COULD_NOT_CONNECT so that ResolveType maps them
                // to CouldNotConnect.
                return new ActivationResponse(new ActivationErrorResponse
                {
                    Message = message,
                    Id = "COULD_NOT_CONNECT",
                });
            }
            catch (Exception exception)
            {
                // Any other exception, including HttpClient request failures and JSON parse
                // errors, is also reported as COULD_NOT_CONNECT.
                var generalErrorMessage = $"Unexpected error occurred during validation, error = {exception}";
                _logger.ErrorFormat(generalErrorMessage);

                return new ActivationResponse(new ActivationErrorResponse
                {
                    Message = generalErrorMessage,
                    Id = "COULD_NOT_CONNECT",
                });
            }
        }

        public bool Deactivate(Activation activation)
        {
            return true;
        }
    }
}
