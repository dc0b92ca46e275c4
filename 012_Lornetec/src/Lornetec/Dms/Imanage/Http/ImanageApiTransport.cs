using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.Imanage.Rest;
using Newtonsoft.Json;

#nullable enable

namespace Lornetec.Dms.Imanage.Http;

/// <summary>The body of a REST reply that the transport accepted.</summary>
internal sealed record ImanageApiReply(HttpStatusCode Status, string Body);

/// <summary>
/// Sends the REST calls: a bearer-token request is built per attempt, a failure status becomes an
/// <see cref="ImanageMutationException"/> or an <see cref="ImanageFailure"/>, and a body-less 200
/// is refused as <see cref="ImanageFailureKind.EmptyResponse"/>.
/// </summary>
internal static class ImanageApiTransport
{
    /// <summary>
    /// Sends a read, retrying 429/503 replies as <see cref="ImanageRetryHandler"/> does, and
    /// returns the body; any failure throws.
    /// </summary>
    public static async Task<ImanageApiReply> SendApiAsync(
        this HttpClient http,
        string url,
        Func<string, HttpRequestMessage> requestFactory,
        string accessToken,
        ImanageOperationContext operation,
        CancellationToken ct)
    {
        for (int attempt = 1; ; attempt++)
        {
            using HttpRequestMessage request = requestFactory(accessToken);
            using HttpResponseMessage response = await http.SendAsync(request, ct).ConfigureAwait(false);

            if (attempt <= ImanageRetryHandler.MaxRetries
                && response.StatusCode is HttpStatusCode.TooManyRequests or HttpStatusCode.ServiceUnavailable)
            {
                await Task.Delay(ImanageRetryHandler.WaitBefore(response, attempt), ct).ConfigureAwait(false);
                continue;
            }

            string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            return Accept(response, body, operation);
        }
    }

    /// <summary>
    /// Sends once (no retry: the call may not be safe to replay) and parses the body; a failure
    /// status, an empty or non-JSON body, or a parser's refusal comes back as a failure.
    /// </summary>
    public static async Task<ImanageResponse<T>> SendApiNoRetryAsync<T>(
        this HttpClient http,
        string url,
        Func<string, HttpRequestMessage> requestFactory,
        string accessToken,
        ImanageOperationContext operation,
        CancellationToken ct,
        Func<string, T> parse)
    {
        try
        {
            using HttpRequestMessage request = requestFactory(accessToken);
            using HttpResponseMessage response = await http.SendAsync(request, ct).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

            ImanageApiReply reply = Accept(response, body, operation, allowEmpty: request.Method == HttpMethod.Delete);
            return ImanageResponse.Success(parse(reply.Body));
        }
        catch (ImanageMutationException e)
        {
            ImanageFailure<T> failure = e.ToFailure<T>();
            failure.InsufficientScope = e.HttpStatus == (int)HttpStatusCode.Forbidden
                && e.ErrorCode?.Contains("scope", StringComparison.OrdinalIgnoreCase) == true;
            return failure;
        }
        catch (JsonReaderException e)
        {
            return new ImanageFailure<T>
            {
                ErrorMessage = $"iManage answered {operation.Describe()} with a body that is not JSON",
                Operation = operation.Name,
                Kind = ImanageFailureKind.NonJson,
                Exception = e
            };
        }
        catch (HttpRequestException e)
        {
            return new ImanageFailure<T> { ErrorMessage = e.Message, Operation = operation.Name, Kind = ImanageFailureKind.Http, Exception = e };
        }
    }

    /// <summary>Streams a GET's body to <paramref name="outputPath"/>; a failure status writes nothing.</summary>
    public static async Task<ImanageResponse> DownloadAuthorizedAsync(
        this HttpClient http, string url, string accessToken, string outputPath, CancellationToken ct)
    {
        using HttpRequestMessage request = new(HttpMethod.Get, url)
        {
            Headers = { Authorization = new AuthenticationHeaderValue("Bearer", accessToken) }
        };

        using HttpResponseMessage response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            return new ImanageFailure
            {
                ErrorMessage = $"download failed (HTTP {(int)response.StatusCode})",
                HttpStatus = (int)response.StatusCode,
                ErrorCode = ImanageRestClient.ErrorCodeOf(body),
                Kind = ImanageFailureKind.Http
            };
        }

        await using (Stream source = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
        await using (FileStream target = File.Create(outputPath))
        {
            await source.CopyToAsync(target, ct).ConfigureAwait(false);
        }

        return ImanageResponse.Success();
    }

    /// <summary>A success status with a body passes; anything else throws.</summary>
    internal static ImanageApiReply Accept(HttpResponseMessage response, string body, ImanageOperationContext operation, bool allowEmpty = false)
    {
        if (!response.IsSuccessStatusCode)
        {
            throw new ImanageMutationException(
                operation.Name,
                ImanageFailureKind.Http,
                $"{operation.Describe()} failed (HTTP {(int)response.StatusCode})",
                (int)response.StatusCode,
                ImanageRestClient.ErrorCodeOf(body));
        }

        if (string.IsNullOrWhiteSpace(body) && !allowEmpty && response.StatusCode != HttpStatusCode.NoContent)
        {
            throw new ImanageMutationException(
                operation.Name,
                ImanageFailureKind.EmptyResponse,
                $"iManage answered {operation.Describe()} with an empty body",
                (int)response.StatusCode);
        }

        return new ImanageApiReply(response.StatusCode, body);
    }
}
