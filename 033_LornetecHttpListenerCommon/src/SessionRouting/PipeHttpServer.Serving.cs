using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipelines;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace Lornetec.HttpListener.Common.SessionRouting;

/// <summary>
/// The serving half of <see cref="PipeHttpServer"/>: one request per pipe instance, spoken in the
/// protocol <see cref="SessionPipeProxy"/> relays: this side's hello frame, the request head as a
/// JSON frame, the request body as <see cref="NamedPipeWriter"/> frames, then the response head
/// as a JSON frame and the response body the same way.
/// </summary>
public sealed partial class PipeHttpServer
{
    /// <summary>How long to wait before trying again when a new pipe instance cannot be made.</summary>
    private static readonly TimeSpan RetryCreateDelay = TimeSpan.FromSeconds(1);

    /// <summary>
    /// The next instance for the accept loop, or null once <paramref name="stop"/> is cancelled.
    /// Creation that fails (e.g. every allowed instance is in use) is retried until it succeeds
    /// or the server stops.
    /// </summary>
    private async Task<NamedPipeServerStream?> CreateNextInstanceAsync(CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            try
            {
                return CreatePipe(first: false);
            }
            catch (IOException ex)
            {
                Log.Debug($"[pipe] {_name}: could not create the next instance: {ex.Message}");
            }

            try
            {
                await Task.Delay(RetryCreateDelay, stop).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }

        return null;
    }

    /// <summary>
    /// Serves the one request that arrives on <paramref name="pipe"/>, then disposes the pipe. A
    /// failure of the application becomes a 500 if the response has not started; a pipe that
    /// breaks ends the connection quietly.
    /// </summary>
    private async Task Serve<TContext>(
        IHttpApplication<TContext> application, NamedPipeServerStream pipe, int id,
        CancellationToken stop) where TContext : notnull
    {
        await using (pipe.ConfigureAwait(false))
        {
            try
            {
                // This side speaks first, so the proxy can refuse a version it does not speak
                // before it sends anything.
                await PipeHttpFraming.WriteHelloAsync(pipe, stop).ConfigureAwait(false);

                var head = await PipeHttpFraming.ReadJsonFrameAsync<Connections.PipeRequestHead>(pipe, stop)
                    .ConfigureAwait(false);
                if (head is null)
                {
                    // The proxy closed the pipe without sending a request.
                    return;
                }

                using var aborted = CancellationTokenSource.CreateLinkedTokenSource(stop);
                var requestHeaders = new HeaderDictionary();
                PipeHttpFraming.ApplyHeaderPairs(requestHeaders, head.Headers);

                var request = new HttpRequestFeature
                {
                    Protocol = "HTTP/1.1",
                    Scheme = "http",
                    Method = head.Method,
                    PathBase = string.Empty,
                    Path = head.Path,
                    QueryString = head.QueryString,
                    RawTarget = head.Path + head.QueryString,
                    Headers = requestHeaders,
                    Body = new NamedPipeReader(pipe),
                };
                var response = new PipeResponse(pipe);

                var features = new FeatureCollection();
                features.Set<IHttpRequestFeature>(request);
                features.Set<IHttpResponseFeature>(response);
                features.Set<IHttpResponseBodyFeature>(response);
                features.Set<IHttpRequestBodyDetectionFeature>(new BodyDetectionFeature(requestHeaders));
                features.Set<IHttpRequestLifetimeFeature>(new RequestLifetimeFeature(aborted));

                var context = application.CreateContext(features);
                Exception? failure = null;
                try
                {
                    await application.ProcessRequestAsync(context).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is not IOException)
                {
                    failure = ex;
                    Log.Error($"[pipe] {_name}: request #{id} failed.", ex);
                    if (!response.HasStarted)
                    {
                        response.StatusCode = StatusCodes.Status500InternalServerError;
                        response.Headers.Clear();
                    }
                }

                try
                {
                    await response.CompleteAsync().ConfigureAwait(false);
                }
                finally
                {
                    await response.FireOnCompletedAsync().ConfigureAwait(false);
                    application.DisposeContext(context, failure);
                }
            }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException or OperationCanceledException)
            {
                Log.Debug($"[pipe] {_name}: connection #{id} ended early: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// The response of one pipe request: the head is sent as a JSON frame right before the first
    /// body frame (after the OnStarting callbacks), the body as <see cref="NamedPipeWriter"/>
    /// frames.
    /// </summary>
    private sealed class PipeResponse : IHttpResponseFeature, IHttpResponseBodyFeature
    {
        private readonly Stream _pipe;
        private readonly NamedPipeWriter _body;
        private readonly Stack<(Func<object, Task> Callback, object State)> _onStarting = new();
        private readonly Stack<(Func<object, Task> Callback, object State)> _onCompleted = new();
        private PipeWriter? _writer;

        public PipeResponse(Stream pipe)
        {
            _pipe = pipe;
            _body = new NamedPipeWriter(pipe, SendHeadAsync);
        }

        public int StatusCode { get; set; } = StatusCodes.Status200OK;
        public string? ReasonPhrase { get; set; }
        public IHeaderDictionary Headers { get; set; } = new HeaderDictionary();
        public bool HasStarted { get; private set; }

        [Obsolete("Use IHttpResponseBodyFeature.Stream instead.")]
        public Stream Body
        {
            get => _body;
            set => throw new NotSupportedException("The pipe response body cannot be replaced.");
        }

        public Stream Stream => _body;

        public PipeWriter Writer => _writer ??= PipeWriter.Create(_body, new StreamPipeWriterOptions(leaveOpen: true));

        public void OnStarting(Func<object, Task> callback, object state) => _onStarting.Push((callback, state));

        public void OnCompleted(Func<object, Task> callback, object state) => _onCompleted.Push((callback, state));

        public void DisableBuffering()
        {
        }

        public Task StartAsync(CancellationToken cancellationToken = default) => _body.EnsureStartedAsync(cancellationToken);

        public Task SendFileAsync(string path, long offset, long? count, CancellationToken cancellationToken = default)
            => SendFileFallback.SendFileAsync(_body, path, offset, count, cancellationToken);

        /// <summary>Flushes what the app wrote and ends the body, sending the head first if nothing was written.</summary>
        public async Task CompleteAsync()
        {
            if (_writer != null)
            {
                await _writer.FlushAsync().ConfigureAwait(false);
            }

            await _body.Terminate(CancellationToken.None).ConfigureAwait(false);
        }

        public async Task FireOnCompletedAsync()
        {
            while (_onCompleted.TryPop(out var entry))
            {
                try
                {
                    await entry.Callback(entry.State).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Debug($"[pipe] an OnCompleted callback failed: {ex.Message}");
                }
            }
        }

        private async Task SendHeadAsync(CancellationToken cancellationToken)
        {
            // OnStarting callbacks run last-registered first, as in Kestrel.
            while (_onStarting.TryPop(out var entry))
            {
                await entry.Callback(entry.State).ConfigureAwait(false);
            }

            HasStarted = true;
            await PipeHttpFraming.WriteJsonFrameAsync(_pipe,
                new PipeResponses.PipeResponseHead(StatusCode, PipeHttpFraming.HeadersToPairs(Headers)),
                cancellationToken).ConfigureAwait(false);
        }
    }
}
