using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Lornetec.Dms.Imanage.Http;

// bounded retry for GET requests that iManage refuses with 429 or 503; every other method
// passes through unretried.
internal sealed class ImanageRetryHandler : DelegatingHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageRetryHandler));

    // 429 and 503 only: both say try again.
    internal const int MaxRetries = 3;

    // a Retry-After longer than this waits this.
    internal static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(20);

    // the product path delays for real; a caller may substitute its own wait.
    private readonly Func<TimeSpan, CancellationToken, Task> wait;

    public ImanageRetryHandler(HttpMessageHandler inner, Func<TimeSpan, CancellationToken, Task>? wait = null)
        : base(inner)
    {
        this.wait = wait ?? Task.Delay;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Attempt 1 is the first send, so a refused GET goes out at most MaxRetries + 1 = 4 times.
        for (int attempt = 1; ; attempt++)
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);

            // Past the last retry a 429 or 503 is returned to the caller as is.
            if (attempt > MaxRetries || request.Method != HttpMethod.Get
                || response.StatusCode is not (HttpStatusCode.TooManyRequests or HttpStatusCode.ServiceUnavailable))
            {
                if (attempt > 1)
                {
                    // the steady state stays silent; a retried request is worth one line.
                    Log.Warn($"iManage HTTP {(int)response.StatusCode} on GET {request.RequestUri?.AbsolutePath} after {attempt - 1} retries");
                }
                return response;
            }

            TimeSpan delay = WaitBefore(response, attempt);
            Log.Warn($"iManage HTTP {(int)response.StatusCode} on GET {request.RequestUri?.AbsolutePath}; retry {attempt} of {MaxRetries} in {delay.TotalSeconds:0.#} s"
                + (response.Headers.RetryAfter is null ? "" : " (Retry-After)"));
            // Each refused response is disposed here; the caller owns only the one finally
            // returned.
            response.Dispose();

            // With the default wait, cancelling here throws rather than returning a response.
            await wait(delay, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    // the server's own asking, when it gave one: a number of seconds or an HTTP-date.
    // absent, one second, doubling with each attempt; always clamped to zero..MaxWait.
    internal static TimeSpan WaitBefore(HttpResponseMessage response, int attempt)
    {
        RetryConditionHeaderValue? retryAfter = response.Headers.RetryAfter;
        // Delta wins over Date, and a date already past gives zero. Without the header, attempts 1
        // to 3 wait 1, 2 and 4 s; Retry-After: 120 waits 20 s.
        TimeSpan asked = retryAfter?.Delta
            ?? (retryAfter?.Date is { } at ? at - DateTimeOffset.UtcNow : TimeSpan.FromSeconds(1 << (attempt - 1)));
        return asked < TimeSpan.Zero ? TimeSpan.Zero
             : asked > MaxWait ? MaxWait
             : asked;
    }
}
