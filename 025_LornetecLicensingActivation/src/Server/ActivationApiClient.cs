/*
 * Sends the activation and validation calls to the licensing server over HTTP and turns every
 * outcome, including transport errors and timeouts, into a result value instead of an exception.
 * The activation body comes from ActivationRequestBuilder and the validation body from a stored
 * LicenseActivation. Each body is serialized with Newtonsoft.Json and posted as UTF-8 JSON through
 * a new client from IHttpClientProvider. Within each call, one 15-second budget covers both the
 * post and the reading of the reply.
 */
using System.Net;
using System.Text;
using Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;
using log4net;
using Newtonsoft.Json;

#nullable enable

namespace Lornetec.Licensing.Activation.Server;

internal class ActivationApiClient
{
    private ActivationRequestBuilder _activationRequestBuilder;
    private IHttpClientProvider _httpClientProvider;

    private static readonly ILog _log = LogManager.GetLogger(typeof(ActivationApiClient));
    /// <summary>
    /// The trailing slash on the base is what makes new Uri(base, "activate") resolve beneath the
    /// v2 segment; without it, the relative part would replace that last segment.
    /// </summary>
    private static readonly Uri _baseAddress = new Uri("https://lornetec.com/licensing/v2/");
    private static readonly Uri _activationUri = new Uri(_baseAddress, "activate");
    private static readonly Uri _validationUri = new Uri(_baseAddress, "validate");

    public ActivationApiClient(ActivationRequestBuilder activationRequestBuilder, IHttpClientProvider httpClientProvider)
    {
        _activationRequestBuilder = activationRequestBuilder;
        _httpClientProvider = httpClientProvider;
    }

    /// <summary>
    /// The result wraps either a LicenseActivation or an ActivationErrorResponse. Rate limiting and
    /// every caught exception get the Id "could_not_connect", so they share one error kind.
    /// </summary>
    public async Task<Activator.ActivationResponse> ActivateProductKey(string key)
    {
        try
        {
            // The builder adds this machine's system id and version 2 to the key.
            string jsonString = JsonConvert.SerializeObject(_activationRequestBuilder.BuildForVersion2(key));
            using StringContent stringContent = new StringContent(jsonString, Encoding.UTF8, "application/json");
            // A new client and handler are created and disposed on each call, so no connection
            // state carries over between activations.
            using var httpClient = _httpClientProvider.GetHttpClient();
            // The same token limits the post and the body read. When it fires, the resulting
            // OperationCanceledException reaches the general catch below and becomes a
            // could_not_connect error.
            using var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            using HttpResponseMessage response = await httpClient
                .PostAsync(_activationUri, stringContent, tokenSource.Token)
                .ConfigureAwait(false);

            switch (response.StatusCode)
            {
                // Both 200 and 201 count as success and must carry a LicenseActivation body.
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                {
                    var responseString = await response.Content.ReadAsStringAsync(tokenSource.Token).ConfigureAwait(false);
                    var activation = JsonConvert.DeserializeObject<LicenseActivation>(responseString);
                    // DeserializeObject returns null for an empty body or the literal null. The
                    // exception thrown here is caught by the general handler below, so it is
                    // reported as could_not_connect and is not propagated.
                    if (activation == null)
                    {
                        throw new InvalidOperationException("Activation response did not deserialize.");
                    }
                    return new Activator.ActivationResponse(activation);
                }
                // These statuses are expected to carry the server's JSON error body, which is
                // returned as is.
                case HttpStatusCode.BadRequest:
                case HttpStatusCode.Forbidden:
                case HttpStatusCode.NotFound:
                {
                    _log.Error($"Activation failed due to {response.StatusCode}");
                    var responseString = await response.Content.ReadAsStringAsync(tokenSource.Token).ConfigureAwait(false);
                    var errorResponse = JsonConvert.DeserializeObject<ActivationErrorResponse>(responseString);
                    // This fallback sets only Message and leaves Id unset.
                    if (errorResponse == null)
                    {
                        errorResponse = new ActivationErrorResponse()
                        {
                            Message = "Empty error response."
                        };
                    }
                    return new Activator.ActivationResponse(errorResponse);
                }
                // Rate limiting gets the same Id as connection failures.
                case HttpStatusCode.TooManyRequests:
                    _log.Error("Activation failed due to Rate limited.");
                    return new Activator.ActivationResponse(new ActivationErrorResponse()
                    {
                        Id = "could_not_connect",
                        Message = "Rate limited."
                    });
                // Only Message is set here, so Id stays unset.
                case HttpStatusCode.InternalServerError:
                    _log.Error("Activation failed due to Internal server error.");
                    return new Activator.ActivationResponse(new ActivationErrorResponse()
                    {
                        Message = "Internal server error."
                    });
                // Any other status, including other 2xx codes, lands here and is not logged.
                default:
                    return new Activator.ActivationResponse(new ActivationErrorResponse()
                    {
                        Message = "Unknown error."
                    });
            }
        }
        catch (WebException webException)
        {
            // The message includes both the response and the status from the exception.
            var error = $"Error when trying to validate the license: got: {webException.Response}, {webException.Status}. ({webException})";
            _log.Error(error);
            return new Activator.ActivationResponse(new ActivationErrorResponse()
            {
                Message = error,
                Id = "could_not_connect"
            });
        }
        catch (Exception e)
        {
            // This handler catches everything else: HttpRequestException, timeouts, JSON parse
            // errors and the InvalidOperationException above.
            var error = $"Error when trying to validate the license: {e}";
            _log.Error(error);
            return new Activator.ActivationResponse(new ActivationErrorResponse()
            {
                Message = error,
                Id = "could_not_connect"
            });
        }

    }

    /// <summary>
    /// The result has three outcomes: Current, Stale, or Unreachable for any failure. The method
    /// never throws.
    /// </summary>
    public async Task<ValidateLicenseResult> ValidateCachedActivation(LicenseActivation activation)
    {
        try
        {
            // The body is built from the stored activation's values, not from the current system.
            string jsonString = JsonConvert.SerializeObject(ValidateActivationRequest.FromActivation(activation));
            using StringContent stringContent = new StringContent(jsonString, Encoding.UTF8, "application/json");
            using var httpClient = _httpClientProvider.GetHttpClient();
            using var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            using var response = await httpClient
                .PostAsync(_validationUri, stringContent, tokenSource.Token)
                .ConfigureAwait(false);

            // Unlike activation, only 200 is accepted, so a 201 here also counts as unreachable.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                _log.Error($"License validation unreachable due to {response.StatusCode}");
                return ValidateLicenseResult.Unreachable;
            }

            var responseString = await response.Content.ReadAsStringAsync(tokenSource.Token).ConfigureAwait(false);
            var validationResponse = JsonConvert.DeserializeObject<ValidateActivationResponse>(responseString);
            // A single check covers a null body, a missing "current" key and an explicit null, and
            // treats all three as unreachable.
            if (validationResponse?.Current.HasValue != true)
            {
                _log.Error("License validation response did not contain a current flag.");
                return ValidateLicenseResult.Unreachable;
            }

            // For example, {"current": false} gives Stale and {"current": true} gives Current.
            return validationResponse!.Current!.Value ? ValidateLicenseResult.Current : ValidateLicenseResult.Stale;
        }
        catch (Exception e)
        {
            _log.Error($"Error when trying to validate the cached activation: {e}");
            return ValidateLicenseResult.Unreachable;
        }
    }

#pragma warning disable CA1822
    public bool Deactivate(LicenseActivation activation)
    {
        return true;

    }
#pragma warning restore CA1822

}
