/*
 * Keeps one iManage session per canonical endpoint URL and routes document operations to the right
 * one. Connect, TryConnectSilent, Disconnect and DisconnectEndpoint add, replace or remove
 * sessions in two maps guarded by a single lock, and disposal is done outside that lock. Each
 * operation first picks a session: by explicit endpoint, by the endpoint registered for a library,
 * or by fallback. It then gets a valid access token for that session and calls the REST client or
 * the dialog tools, turning exceptions into failure responses. Libraries seen in results are
 * registered against their endpoint, so later library-based calls find the same session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.ExceptionHandling;
using log4net;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Sessions;
using Lornetec.Dms.Imanage.Tools;
using Newtonsoft.Json.Linq;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Imanage.Models;

namespace Lornetec.Dms.Imanage
{
    public sealed class ImanageService : IImanageService, IDisposable
    {
        /// <summary>A document found by id, plus where it lives.</summary>
        internal readonly record struct DocumentLookupHit(
            ImanageFileDescriptor Descriptor,
            Models.IImanageDocumentInfo Info,
            string Endpoint,
            IImanageSession Session);
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageService));

        /// <summary>
        /// Guards both session maps. Every read or write of _sessions and _sessionEndpointKeys
        /// takes it, while token calls, REST calls and session disposal run outside it.
        /// </summary>
        private readonly object syncRoot = new();
        private readonly IImanageConfig _config;
        private readonly IImanageEndpointProvider _endpointProvider;
        private readonly IImanageLibraryEndpointResolver _libraryResolver;
        private readonly ImanageSessionFactory _sessionFactory;
        private readonly ImanageRestClient _restClient;
        private readonly IImanageTokenManager _tokenManager;
        private readonly IImanageDialogTools? _dialogTools;
        /// <summary>
        /// Sessions keyed by canonical endpoint URL, so differently written URLs for one server
        /// share one entry, and each key holds at most one session.
        /// </summary>
        private readonly IDictionary<string, IImanageSession> _sessions = new Dictionary<string, IImanageSession>();
        /// <summary>
        /// Reverse of _sessions, mapping a session to its key. Each writer updates both maps
        /// together, so a replaced or removed session loses its reverse entry.
        /// </summary>
        private readonly IDictionary<IImanageSession, string> _sessionEndpointKeys = new Dictionary<IImanageSession, string>();
        /// <summary>
        /// Shared static resolver that parses resource identifier strings for
        /// UploadFileVersionSilent.
        /// </summary>
        private static readonly ImanageInputResourceIdentifierResolver ResourceIdentifierResolver = new();

        /// <summary>
        /// Only stores the collaborators. No session exists until Connect or TryConnectSilent
        /// succeeds.
        /// </summary>
        public ImanageService(
            IImanageConfig config,
            IImanageEndpointProvider endpointProvider,
            IImanageLibraryEndpointResolver libraryResolver,
            ImanageSessionFactory sessionFactory,
            ImanageRestClient restClient,
            IImanageTokenManager tokenManager,
            IEnumerable<IImanageDialogTools>? dialogTools = null)
        {
            _config = config;
            _endpointProvider = endpointProvider;
            _libraryResolver = libraryResolver;
            _sessionFactory = sessionFactory;
            _restClient = restClient;
            _tokenManager = tokenManager;
            // Only the first dialog tools instance is used. With none, each dialog-based call
            // returns "iManage dialogs are unavailable".
            _dialogTools = dialogTools?.FirstOrDefault();
        }

        public bool Connected
        {
            // True when any stored session reports itself connected, even if sessions at other
            // endpoints are not.
            get { lock (syncRoot) return _sessions.Values.Any(s => s.Connected); }
        }

        public string UserIdentity
        {
            get
            {
                lock (syncRoot)
                {
                    // Takes whichever connected session the dictionary yields first, so with
                    // several endpoints connected the identity may come from any of them.
                    var s = _sessions.Values.FirstOrDefault(ss => ss.Connected);
                    if (s == null)
                        throw new InvalidOperationException("not connected");
                    return s.UserIdentity;
                }
            }
        }

        public ImanageResponse Connect(Uri? uri)
        {
            // A null uri falls back to the provider's active server URL. The raw URL goes to the
            // factory, and only the canonical form is used as the map key.
            var endpointUrl = uri?.AbsoluteUri ?? _endpointProvider.GetActiveServerUrl();
            // Canonicalizing before anything else means an invalid URL throws ArgumentException
            // before any session is created or state changes.
            var key = CanonicalizeEndpointUrl(endpointUrl);

            // Build the new session before touching current state, so failure leaves it connected.
            IImanageSession? previous = null;
            ImanageResponse<IImanageSession> created = _sessionFactory.CreateSession(_config, endpointUrl);
            if (created is not ImanageSuccess<IImanageSession> success)
                return created;

            lock (syncRoot)
            {
                // Replacing an existing session also drops its reverse-map entry, so the old
                // object no longer resolves to a key once it is disposed.
                if (_sessions.TryGetValue(key, out previous))
                {
                    _sessions[key] = success.Result;
                    _sessionEndpointKeys.Remove(previous);
                }
                else
                {
                    _sessions[key] = success.Result;
                }
                _sessionEndpointKeys[success.Result] = key;
            }

            // Disposal runs outside the lock so a slow or throwing Dispose cannot block other
            // callers. Errors are only logged, and the new session stays in place.
            try { previous?.Dispose(); }
            catch (Exception e) { Log.Warn("Error disposing previous session", e); }

            return success;
        }

        /// <summary>
        /// Like Connect, but uses the factory's silent path and returns early when the endpoint
        /// already has a connected session. A stored but disconnected session is replaced.
        /// </summary>
        public ImanageResponse TryConnectSilent(Uri? uri = null)
        {
            var endpointUrl = uri?.AbsoluteUri ?? _endpointProvider.GetActiveServerUrl();
            var key = CanonicalizeEndpointUrl(endpointUrl);

            lock (syncRoot)
            {
                // The lock is released before the factory call, so session creation never holds
                // it.
                if (_sessions.TryGetValue(key, out var existing) && existing.Connected)
                    return ImanageResponse.Success();
            }

            var created = _sessionFactory.TryCreateSessionSilent(_config, endpointUrl);
            if (created is not ImanageSuccess<IImanageSession> success)
                return created;

            IImanageSession? previous = null;
            lock (syncRoot)
            {
                if (_sessions.TryGetValue(key, out previous))
                {
                    _sessionEndpointKeys.Remove(previous);
                }

                _sessions[key] = success.Result;
                _sessionEndpointKeys[success.Result] = key;
            }

            try { previous?.Dispose(); }
            catch (Exception e) { Log.Warn("Error disposing previous session", e); }

            // Returns a plain success rather than the session, unlike Connect.
            return ImanageResponse.Success();
        }

        /// <summary>
        /// Creates a throwaway session against the given or active server and disposes it at once.
        /// The stored sessions are not touched.
        /// </summary>
        public ImanageResponse TestConnection(string? serverUrl)
        {
            var url = string.IsNullOrWhiteSpace(serverUrl)
                ? _endpointProvider.GetActiveServerUrl()
                : serverUrl;
            // Here the canonical URL, not the raw one, is what reaches the factory.
            url = CanonicalizeEndpointUrl(url);

            var result = _sessionFactory.CreateSession(_config, url);
            if (result is not ImanageSuccess<IImanageSession> success)
                return result;

            try { success.Result.Dispose(); }
            catch (Exception e) { Log.Warn("Error disposing test session", e); }

            return ImanageResponse.Success();
        }

        public void Disconnect()
        {
            List<IImanageSession> toDispose;
            lock (syncRoot)
            {
                // Snapshot and clear under the lock, then dispose outside it. A throwing Dispose
                // is logged and the loop continues with the remaining sessions. Cached token state
                // is left as is, unlike in DisconnectEndpoint.
                toDispose = _sessions.Values.ToList();
                _sessions.Clear();
                _sessionEndpointKeys.Clear();
            }

            foreach (var session in toDispose)
            {
                try { session.Dispose(); }
                catch (Exception e) { Log.Warn("Error disposing session", e); }
            }
        }

        public void Dispose()
        {
            // Disposing is the same as Disconnect, and nothing marks the service as disposed.
            Disconnect();
        }

        #region Internal helpers

        /// <summary>
        /// Returns null rather than a failure, so callers can map any token problem to "not
        /// connected".
        /// </summary>
        private string? TryGetValidToken(IImanageSession c)
        {
            if (_tokenManager.GetValidAccessToken(c.EndpointUrl, c.ClientId) is ImanageSuccess<string> success)
                return success.Result;

            Log.Warn("Could not get valid access token for session.");
            return null;
        }

        private async Task<string?> TryGetValidTokenAsync(IImanageSession c, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) avoids resuming on the caller's synchronization context.
            if (await _tokenManager
                    .GetValidAccessTokenAsync(c.EndpointUrl, c.ClientId, cancellationToken)
                    .ConfigureAwait(false) is ImanageSuccess<string> success)
                return success.Result;

            Log.Warn("Could not get valid access token for session.");
            return null;
        }

        /// <summary>
        /// The single place that turns an endpoint string into a map key. It throws
        /// ArgumentException for anything EndpointUrl.TryCreate rejects, so every method that
        /// canonicalizes can throw on bad input.
        /// </summary>
        private static string CanonicalizeEndpointUrl(string endpointUrl)
        {
            if (!EndpointUrl.TryCreate(endpointUrl, out var endpoint) || endpoint is null)
                throw new ArgumentException($"Invalid endpoint URL: {endpointUrl}", nameof(endpointUrl));

            return endpoint.Canonical;
        }

        private IImanageSession? GetAnySession()
        {
            // Returns any connected session in dictionary order, for use when no specific endpoint
            // applies.
            lock (syncRoot) return _sessions.Values.FirstOrDefault(s => s.Connected);
        }

        private List<IImanageSession> GetConnectedSessions()
        {
            // Returns a snapshot list so callers can iterate without holding the lock.
            lock (syncRoot) return _sessions.Values.Where(s => s.Connected).ToList();
        }

        private string? TryGetSessionEndpointKey(IImanageSession c)
        {
            lock (syncRoot)
            {
                // Null when the session was replaced or removed, since those paths drop its
                // reverse entry.
                return _sessionEndpointKeys.TryGetValue(c, out var key) ? key : null;
            }
        }

        /// <summary>
        /// Stamps <see cref="ImanageFileDescriptor.DmsLink"/> from the session's endpoint URL.
        /// </summary>
        private static ImanageFileDescriptor WithSessionDmsLink(ImanageFileDescriptor d, IImanageSession c)
        {
            try
            {
                // Trailing slashes are trimmed so the link never has a doubled slash: the trimmed
                // base is followed by "/work/link/d/" and the ResourceId. A blank endpoint, or any
                // exception, returns the descriptor unchanged.
                var baseUrl = c.EndpointUrl?.TrimEnd('/');
                if (!string.IsNullOrWhiteSpace(baseUrl))
                    return d.WithDmsLink(baseUrl + "/work/link/d/" + d.ResourceId);
            }
            catch (Exception e)
            {
                Log.Warn("Failed to construct DMS link for file descriptor", e);
            }
            return d;
        }

        /// <summary>
        /// Tries sources in this order: a blank library gives any connected session, and a library
        /// registered to an endpoint gives that endpoint's session if connected. Failing that, it
        /// takes the only connected session, or with several, the active server's session. Returns
        /// null otherwise, for example with two connected sessions when the active server is not
        /// among them.
        /// </summary>
        private IImanageSession? ResolveSessionForLibrary(string? libraryId)
        {
            if (string.IsNullOrWhiteSpace(libraryId))
                return GetAnySession();

            var resolvedEndpoint = _libraryResolver.TryGetEndpointForLibrary(libraryId);
            if (!string.IsNullOrWhiteSpace(resolvedEndpoint))
            {
                var key = CanonicalizeEndpointUrl(resolvedEndpoint);
                lock (syncRoot)
                {
                    // A registered endpoint whose session is missing or disconnected falls through
                    // to the fallbacks below rather than failing.
                    if (_sessions.TryGetValue(key, out var c) && c.Connected)
                        return c;
                }
            }

            var connected = GetConnectedSessions();
            if (connected.Count == 1)
                return connected[0];
            if (connected.Count > 1)
            {
                var active = CanonicalizeEndpointUrl(_endpointProvider.GetActiveServerUrl());
                lock (syncRoot)
                {
                    if (_sessions.TryGetValue(active, out var c) && c.Connected)
                        return c;
                }
            }
            return null;
        }

        private IImanageSession? BaseSession(string? endpointUrl)
        {
            // Returns the stored session even when it is disconnected. Callers check Connected
            // themselves.
            var key = CanonicalizeEndpointUrl(endpointUrl);
            lock (syncRoot)
            {
                _sessions.TryGetValue(key, out var c);
                return c;
            }
        }

        private void RegisterLibraryForEndpoint(string? libraryId, string endpointUrl)
        {
            // Blank library ids are ignored, so descriptors without a library register nothing.
            if (!string.IsNullOrWhiteSpace(libraryId))
                _libraryResolver.RegisterLibraryForEndpoint(libraryId!, endpointUrl);
        }

        private void RegisterLibraryForSession(ImanageFileDescriptor descriptor, IImanageSession fileSession)
        {
            // Uses the session's own map key, so a session that was already replaced or removed
            // registers nothing.
            var sessionEndpointKey = TryGetSessionEndpointKey(fileSession);
            if (sessionEndpointKey is not null && !string.IsNullOrWhiteSpace(descriptor.Library))
                _libraryResolver.RegisterLibraryForEndpoint(descriptor.Library, sessionEndpointKey);
        }

        /// <summary>
        /// Tenant hint derived from the canonical endpoint key through the endpoint provider.
        /// </summary>
        private string ResolveTenantHint(string endpointUrl) =>
            ImanageTenantHints.ForEndpointKey(_endpointProvider, endpointUrl);

        /// <summary>
        /// Synchronous helper for library-based operations. It resolves the session and token, runs
        /// the work, and maps any exception through HandleError. A missing session or token both
        /// become "not connected".
        /// </summary>
        private ImanageResponse<TResponse> WithSessionFor<TResponse>(
            string? libraryId,
            Func<string, IImanageSession, ImanageResponse<TResponse>> work)
        {
            var session = ResolveSessionForLibrary(libraryId);
            if (session == null || !session.Connected)
                return ImanageResponse.Failure<TResponse>("not connected");

            var token = TryGetValidToken(session);
            if (token == null)
                return ImanageResponse.Failure<TResponse>("not connected");

            try
            {
                return work(token, session);
            }
            catch (Exception e)
            {
                return HandleError(e).As<TResponse>();
            }
        }

        /// <summary>
        /// Adapts the untyped failure into the typed response through As.
        /// </summary>
        private Task<ImanageResponse<TResponse>> WithSessionForAsync<TResponse>(
            IImanageSession session,
            Func<string, IImanageSession, Task<ImanageResponse<TResponse>>> work,
            CancellationToken cancellationToken) =>
            WithSessionAsync(session, work, static fail => fail.As<TResponse>(), cancellationToken);

        /// <summary>
        /// Untyped variant, where failures pass through unchanged.
        /// </summary>
        private Task<ImanageResponse> WithSessionAsync(
            IImanageSession session,
            Func<string, IImanageSession, Task<ImanageResponse>> work,
            CancellationToken cancellationToken) =>
            WithSessionAsync(session, work, static f => f, cancellationToken);

        /// <summary>
        /// Shared async core. The caller resolves the session beforehand, and a null session yields
        /// "not connected" rather than an exception.
        /// </summary>
        private async Task<TResponse> WithSessionAsync<TResponse>(
            IImanageSession session,
            Func<string, IImanageSession, Task<TResponse>> work,
            Func<ImanageFailure, TResponse> failed,
            CancellationToken cancellationToken)
        {
            if (session is null || !session.Connected)
                return failed(ImanageResponse.Failure("not connected"));

            var token = await TryGetValidTokenAsync(session, cancellationToken).ConfigureAwait(false);
            if (token is null)
                return failed(ImanageResponse.Failure("not connected"));

            try
            {
                return await work(token, session).ConfigureAwait(false);
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                return failed(HandleError(e));
            }
        }

        /// <summary>
        /// Logs and forwards the exception and turns it into a failure. A connection failure
        /// (timeout, cancellation or HTTP request failure) is flagged so callers can distinguish
        /// "couldn't reach iManage" from other failures.
        /// </summary>
        private static ImanageFailure HandleError(Exception e)
        {
            // Logs and publishes to ExceptionsPubSub before classifying. The true argument marks
            // the failure as a connection failure.
            Log.Error(e);
            ExceptionsPubSub.Instance.RequestHandling(e);
            return IsConnectionFailure(e)
                ? ImanageResponse.Failure("Could not reach iManage (timed out or connection failed).", true)
                : ImanageResponse.Failure("operation failed");
        }

        internal static bool IsConnectionFailure(Exception e)
        {
            // Unwraps nested AggregateExceptions through InnerException, checks the type, then
            // recurses into the inner chain. For example, an AggregateException wrapping an
            // IOException that wraps an HttpRequestException counts as a connection failure.
            while (e is AggregateException a && a.InnerException != null)
                e = a.InnerException;

            return e is TaskCanceledException or OperationCanceledException or TimeoutException or System.Net.Http.HttpRequestException
                || (e.InnerException != null && IsConnectionFailure(e.InnerException));
        }

        /// <summary>
        /// Untyped twin of WithSessionFor, for operations that return a plain ImanageResponse.
        /// </summary>
        private ImanageResponse ExecuteWithSession(
            string? libraryId,
            Func<string, IImanageSession, ImanageResponse> work)
        {
            var session = ResolveSessionForLibrary(libraryId);
            if (session == null || !session.Connected)
                return ImanageResponse.Failure("not connected");

            var token = TryGetValidToken(session);
            if (token == null)
                return ImanageResponse.Failure("not connected");

            try
            {
                return work(token, session);
            }
            catch (Exception e)
            {
                return HandleError(e);
            }
        }

        #endregion

        #region Selection and metadata operations

        /// <summary>
        /// Uses only the session stored for the given endpoint, with no library-based or
        /// any-session fallback.
        /// </summary>
        public ImanageResponse<ImanageFileDescriptor> SelectFile(string? endpointUrl)
        {
            var session = BaseSession(endpointUrl);
            if (session == null || !session.Connected)
                return ImanageResponse.Failure<ImanageFileDescriptor>("not connected");
            var token = TryGetValidToken(session);
            if (token == null)
                return ImanageResponse.Failure<ImanageFileDescriptor>("not connected");
            if (_dialogTools == null)
                return ImanageResponse.Failure<ImanageFileDescriptor>("iManage dialogs are unavailable");

            var resultResponse = _dialogTools.SelectFile(
                _restClient,
                token,
                session.EndpointUrl,
                _config.ClientId);

            if (resultResponse is not ImanageSuccess<ImanageFileDescriptor> success)
                return resultResponse;

            // The library is registered under the canonical key so later library-based calls
            // resolve to this endpoint. The tenant hint is applied before the DMS link is stamped.
            var endpointKey = CanonicalizeEndpointUrl(endpointUrl);
            RegisterLibraryForEndpoint(success.Result.Library, endpointKey);
            return ImanageResponse.Success(WithSessionDmsLink(
                success.Result.WithTenantHint(ResolveTenantHint(endpointKey)), session));
        }

        public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles(string? endpointUrl)
        {
            var session = BaseSession(endpointUrl);
            if (session == null || !session.Connected)
                return ImanageResponse.Failure<IEnumerable<ImanageFileDescriptor>>("not connected");
            var token = TryGetValidToken(session);
            if (token == null)
                return ImanageResponse.Failure<IEnumerable<ImanageFileDescriptor>>("not connected");
            if (_dialogTools == null)
                return ImanageResponse.Failure<IEnumerable<ImanageFileDescriptor>>("iManage dialogs are unavailable");

            var resultResponse = _dialogTools.SelectFiles(
                _restClient,
                token,
                session.EndpointUrl,
                _config.ClientId);

            if (resultResponse is not ImanageSuccess<IEnumerable<ImanageFileDescriptor>> success)
                return resultResponse;

            var endpointKey = CanonicalizeEndpointUrl(endpointUrl);
            var tenantHint = ResolveTenantHint(endpointKey);

            // ToArray runs the projection once, right here, so each descriptor's library is
            // registered exactly once rather than on every enumeration by the caller.
            return ImanageResponse.Success((IEnumerable<ImanageFileDescriptor>)success.Result
                .Select(descriptor =>
                {
                    RegisterLibraryForEndpoint(descriptor.Library, endpointKey);
                    return WithSessionDmsLink(descriptor.WithTenantHint(tenantHint), session);
                })
                .ToArray());
        }

        /// <summary>
        /// Uses the active server's endpoint.
        /// </summary>
        public ImanageResponse<ImanageFileDescriptor> SelectFile()
        {
            var defaultUrl = _endpointProvider.GetActiveServerUrl();
            return SelectFile(defaultUrl);
        }

        public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles()
        {
            var defaultUrl = _endpointProvider.GetActiveServerUrl();
            return SelectFiles(defaultUrl);
        }

        #endregion

        #region Versioning

        public ImanageResponse<ImanageVersionInfo[]> GetVersionInfo(ImanageFileDescriptor fileDescriptor)
        {
            // The session is chosen from the descriptor's library through
            // ResolveSessionForLibrary.
            return WithSessionFor(fileDescriptor.Library, (token, s) =>
                _restClient.GetVersions(token, s.EndpointUrl, fileDescriptor));
        }

        /// <summary>
        /// Endpoint-specific variant. Exceptions are logged and published as in HandleError but
        /// reported as "operation failed", without the connection-failure flag.
        /// </summary>
        public ImanageResponse<ImanageVersionInfo[]> GetVersionInfo(ImanageFileDescriptor fileDescriptor, string endpointUrl)
        {
            var session = BaseSession(endpointUrl);
            if (session == null || !session.Connected)
                return ImanageResponse.Failure<ImanageVersionInfo[]>("not connected");
            var token = TryGetValidToken(session);
            if (token == null)
                return ImanageResponse.Failure<ImanageVersionInfo[]>("not connected");

            // Registration happens before the REST call, so it takes effect even if the call
            // fails.
            RegisterLibraryForEndpoint(fileDescriptor.Library, CanonicalizeEndpointUrl(endpointUrl));

            try
            {
                return _restClient.GetVersions(token, session.EndpointUrl, fileDescriptor);
            }
            catch (Exception e)
            {
                Log.Error(e);
                ExceptionsPubSub.Instance.RequestHandling(e);
                return ImanageResponse.Failure<ImanageVersionInfo[]>("operation failed");
            }
        }
        #endregion

        #region Download / Upload
        public ImanageResponse DownloadFile(ImanageFileDescriptor fileDescriptor, string outputFile)
        {
            // Blocks on the async version, with no cancellation.
            return Utilities.NetStandard.AsyncHelpers.RunSync(() =>
                DownloadFileAsync(fileDescriptor, outputFile, CancellationToken.None));
        }

        public Task<ImanageResponse> DownloadFileAsync(ImanageFileDescriptor fileDescriptor, string outputFile, CancellationToken cancellationToken) =>
            WithSessionAsync(ResolveSessionForLibrary(fileDescriptor.Library), (token, s) =>
                    _restClient.GetDocumentAsync(
                           token,
                            s.EndpointUrl,
                            fileDescriptor.ResourceId,
                            fileDescriptor.Library,
                            outputFile,
                            cancellationToken),
                    cancellationToken);

        public ImanageResponse DownloadFile(ImanageFileDescriptor fileDescriptor, string endpointUrl, string outputFile)
        {
            // Blocks on the endpoint-specific async version, with no cancellation.
            return Utilities.NetStandard.AsyncHelpers.RunSync(() =>
                DownloadFileAsync(fileDescriptor, endpointUrl, outputFile, CancellationToken.None));
        }

        public Task<ImanageResponse> DownloadFileAsync(
            ImanageFileDescriptor fileDescriptor,
            string endpointUrl,
            string outputFile,
            CancellationToken cancellationToken) =>
            WithSessionAsync(BaseSession(endpointUrl), (token, s) =>
                    _restClient.GetDocumentAsync(
                        token,
                        s.EndpointUrl,
                        fileDescriptor.ResourceId,
                        fileDescriptor.Library,
                        outputFile,
                        cancellationToken),
                    cancellationToken);

        /// <summary>
        /// Synchronous REST path routed by library, mapping exceptions through HandleError.
        /// </summary>
        public ImanageResponse DownloadFile(string resourceId, string library, string outputFile)
        {
            return ExecuteWithSession(library, (token, s) =>
                _restClient.GetDocument(token, s.EndpointUrl, resourceId, library, outputFile));
        }

        /// <summary>Resolves the session + bearer token, or <c>null</c> + <paramref name="failure"/>.</summary>
        private (string Token, IImanageSession Session)? TryResolveSessionAndToken(string? endpointUrl, out ImanageResponse? failure)
        {
            // A blank endpoint falls back to the active server. The fallback to any connected
            // session applies only when nothing is stored under the key, so a stored but
            // disconnected session still yields "not connected".
            var activeUrl = !string.IsNullOrWhiteSpace(endpointUrl) ? endpointUrl : _endpointProvider.GetActiveServerUrl();
            var session = BaseSession(activeUrl) ?? GetAnySession();
            if (session == null || !session.Connected)
            {
                failure = ImanageResponse.Failure("not connected");
                return null;
            }
            var token = TryGetValidToken(session);
            if (token == null)
            {
                failure = ImanageResponse.Failure("not connected");
                return null;
            }
            failure = null;
            return (token, session);
        }

        public ImanageResponse UploadFile(FilePath path, FileName fileName, string? initialNavigationPath = null)
        {
            // Dialog availability is checked first, so that failure takes precedence over
            // connection failures.
            if (_dialogTools == null)
                return ImanageResponse.Failure("iManage dialogs are unavailable");
            var resolved = TryResolveSessionAndToken(null, out var failure);
            if (resolved == null)
                return failure!;

            return _dialogTools.UploadFile(
                _restClient,
                resolved.Value.Token,
                resolved.Value.Session.EndpointUrl!,
                _config.ClientId,
                (string)path,
                fileName.ToString(),
                initialNavigationPath);
        }

        /// <summary>
        /// Same as the endpoint-less overload, except the given endpoint is tried before any
        /// fallback.
        /// </summary>
        public ImanageResponse UploadFile(FilePath path, FileName fileName, string endpointUrl, string? initialNavigationPath = null)
        {
            if (_dialogTools == null)
                return ImanageResponse.Failure("iManage dialogs are unavailable");
            var resolved = TryResolveSessionAndToken(endpointUrl, out var failure);
            if (resolved == null)
                return failure!;

            return _dialogTools.UploadFile(
                _restClient,
                resolved.Value.Token,
                resolved.Value.Session.EndpointUrl!,
                _config.ClientId,
                (string)path,
                fileName.ToString(),
                initialNavigationPath);
        }

        /// <summary>
        /// Uses the active server's endpoint.
        /// </summary>
        public ImanageResponse UploadFileAndMarkAsRelated(FilePath path, FileName fileName)
        {
            var defaultUrl = _endpointProvider.GetActiveServerUrl();
            return UploadFileAndMarkAsRelated(path, fileName, defaultUrl);
        }

        /// <summary>
        /// Uploads through the dialog, then asks the user to pick a related document and links the
        /// two. Only the upload's outcome is returned: a failed link or a failed selection is
        /// logged, and the upload success is still returned.
        /// </summary>
        public ImanageResponse UploadFileAndMarkAsRelated(FilePath path, FileName fileName, string endpointUrl)
        {
            if (_dialogTools == null)
                return ImanageResponse.Failure("iManage dialogs are unavailable");
            var session = BaseSession(endpointUrl);
            if (session == null || !session.Connected)
                return ImanageResponse.Failure("not connected");
            var token = TryGetValidToken(session);
            if (token == null)
                return ImanageResponse.Failure("not connected");

            var uploadResponse = _dialogTools.UploadFile(
                _restClient,
                token,
                session.EndpointUrl,
                _config.ClientId,
                (string)path,
                fileName.ToString(),
                null);
            // Only an ImanageSuccess<ImanageSimplifiedDocument> goes on. Any other response is
            // returned unchanged.
            if (uploadResponse is not ImanageSuccess<ImanageSimplifiedDocument> uploadSuccess)
                return uploadResponse;

            var relatedSelection = _dialogTools.SelectFile(
                _restClient,
                token,
                session.EndpointUrl,
                _config.ClientId);

            if (relatedSelection is ImanageSuccess<ImanageFileDescriptor> selectionSuccess)
            {
                // The library of the picked document, not that of the uploaded one, is registered
                // here.
                RegisterLibraryForEndpoint(selectionSuccess.Result.Library, CanonicalizeEndpointUrl(endpointUrl));

                var linked = _restClient.SetRelatedDocument(
                    token,
                    session.EndpointUrl,
                    uploadSuccess.Result.Id,
                    uploadSuccess.Result.Library,
                    selectionSuccess.Result.ResourceId);
                if (!linked)
                    Log.Warn($"iManage related linking failed for uploaded document '{uploadSuccess.Result.Id}'.");
            }
            else if (relatedSelection is ImanageFailure<ImanageFileDescriptor> relatedFailure &&
                     !relatedFailure.ErrorMessage.Contains("cancel", StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn($"iManage related selection failed after upload: {relatedFailure.ErrorMessage}");
            }

            return uploadSuccess;
        }

        /// <summary>
        /// Adds a new version through the dialog, using the active server's session or any
        /// connected one.
        /// </summary>
        public ImanageResponse UploadFileVersion(FilePath filePath)
        {
            if (_dialogTools == null)
                return ImanageResponse.Failure("iManage dialogs are unavailable");
            var resolved = TryResolveSessionAndToken(null, out var failure);
            if (resolved == null)
                return failure!;

            return _dialogTools.UploadFileAsNewVersion(
                _restClient,
                resolved.Value.Token,
                resolved.Value.Session.EndpointUrl!,
                _config.ClientId,
                (string)filePath);
        }

        public ImanageResponse UploadFileVersion(FilePath filePath, string endpointUrl)
        {
            if (_dialogTools == null)
                return ImanageResponse.Failure("iManage dialogs are unavailable");
            var resolved = TryResolveSessionAndToken(endpointUrl, out var failure);
            if (resolved == null)
                return failure!;

            return _dialogTools.UploadFileAsNewVersion(
                _restClient,
                resolved.Value.Token,
                resolved.Value.Session.EndpointUrl!,
                _config.ClientId,
                (string)filePath);
        }

        /// <summary>
        /// Uploads <paramref name="path"/> as a new version of the doc named by
        /// <paramref name="resourceIdentifier"/>, entirely through the REST API, without any dialog.
        /// <para>
        /// The new version's type is taken from the existing document's profile when it can be read.
        /// A connection failure is surfaced as <see cref="ImanageResponse.Failure(string, bool)"/> with
        /// the connection-failure flag set.
        /// </para>
        /// </summary>
        public ImanageResponse<ImanageSimplifiedDocument> UploadFileVersionSilent(
            string resourceIdentifier,
            FilePath path,
            FileName fileName)
        {
            // The resolver may return another type or null. Only an ImanageFileDescriptor with a
            // known version number goes on to the upload.
            var base_ = ResourceIdentifierResolver.Resolve(resourceIdentifier);
            var descriptor = base_ as ImanageFileDescriptor;
            if (descriptor is null)
            {
                return ImanageResponse.Failure<ImanageSimplifiedDocument>(
                    $"Cannot save a new version: '{resourceIdentifier}' is not a valid iManage resource identifier.");
            }

            if (descriptor.VersionNumber == null)
            {
                return ImanageResponse.Failure<ImanageSimplifiedDocument>(
                    $"Cannot save a new version of '{descriptor.Library}!{descriptor.DocumentId}': the original version number is unknown.");
            }

            // ResourceId is used both for reading the profile and for posting the version.
            var docId = descriptor.ResourceId;

            return WithSessionFor<ImanageSimplifiedDocument>(descriptor.Library, (token, s) =>
            {
                // For example, "Report.final.docx" gives "Report.final" and "docx".
                var fileNameNoExt = Path.GetFileNameWithoutExtension(fileName.ToString());
                var fileExtNoDot = Path.GetExtension(fileName.ToString()).TrimStart('.');

                // May be null when the profile can't be read. The null is passed unchanged to the
                // profile builder.
                var versionType = ResolveVersionTypeForDocument(
                    token, s.EndpointUrl!, descriptor.Library, docId, fileExtNoDot);

                var json = ImanageUploadProfileBuilder.BuildMinimalProfileJson(
                    (string)path,
                    fileNameNoExt,
                    fileExtNoDot,
                    versionType);

                // Exceptions here, including connection failures let through by the version-type
                // lookup, are caught by WithSessionFor and mapped through HandleError.
                return _restClient.PostVersion(token, s.EndpointUrl!, descriptor.Library, docId, json, (string)path);
            });
        }

        private string? ResolveVersionTypeForDocument(
            string token,
            string endpointUrl,
            string libraryId,
            string documentId,
            string newExtension)
        {
            // Prefixes each warning with the document id.
            return ResolveVersionTypeFromProfile(
                () => _restClient.GetDocumentProfile(token, endpointUrl, libraryId, documentId),
                newExtension,
                (message, exception) => Log.Warn($"'{documentId}': {message}", exception));
        }

        /// <summary>
        /// Picks the <c>version_type</c> for a new version from the existing document's profile.
        /// Returns <c>null</c> when the profile can't be read.
        /// </summary>
        internal static string? ResolveVersionTypeFromProfile(
            Func<ImanageResponse<IImanageDocumentInfo>> readProfile,
            string newExtension,
            Action<string, Exception?> warn)
        {
            // The filter excludes connection failures, so they escape to WithSessionFor, where
            // HandleError flags them. Other exceptions are only logged and yield null.
            try
            {
                var profile = readProfile();
                if (profile is ImanageSuccess<IImanageDocumentInfo> success)
                    return ImanageUploadProfileBuilder.ResolveVersionType(
                        success.Result.Type, success.Result.Extension, newExtension);

                // A null profile, or a non-success that is not an ImanageFailure, is reported as
                // "no profile returned".
                var message = (profile as ImanageFailure)?.ErrorMessage ?? "no profile returned";
                warn($"Could not read existing document profile ({message}); {"deriving new version type from extension"}.", null);
            }
            // A connection failure propagates so the caller flags it.
            catch (Exception e) when (!IsConnectionFailure(e))
            {
                warn("Could not read existing document profile; deriving new version type from extension.", e);
            }

            return null;
        }
        #endregion
        #region Silent Methods
        /// <summary>
        /// Any failure to resolve a session or token is reported as "not connected". The session
        /// comes from the active server or any connected one.
        /// </summary>
        public ImanageResponse<(string libraryId, string folderId)> PickFolder()
        {
            if (_dialogTools == null)
                return ImanageResponse.Failure<(string, string)>("iManage dialogs are unavailable");
            var resolved = TryResolveSessionAndToken(null, out var failure);
            if (resolved == null)
                return ImanageResponse.Failure<(string, string)>("not connected");

            return _dialogTools.PickFolder(
                _restClient,
                resolved.Value.Token,
                resolved.Value.Session.EndpointUrl,
                _config.ClientId);
        }

        public ImanageResponse<ImanageSimplifiedDocument> UploadFileToFolderSilent(
            string libraryId,
            string folderId,
            FilePath path,
            FileName fileName)
        {
            // Dialog tools are required even for this silent upload, because the upload is
            // performed through them.
            if (_dialogTools == null)
                return ImanageResponse.Failure<ImanageSimplifiedDocument>("iManage dialogs are unavailable");

            return WithSessionFor(libraryId, (token, s) =>
                _dialogTools.UploadFileToFolderSilent(
                    _restClient,
                    token,
                    s.EndpointUrl,
                    _config.ClientId,
                    libraryId,
                    folderId,
                    (string)path,
                    fileName.ToString()));
        }

        /// <summary>
        /// Blocks on the async version, with no cancellation.
        /// </summary>
        public ImanageResponse<IImanageDocumentInfo> GetDocumentInfo(string libId, string docId) =>
            Utilities.NetStandard.AsyncHelpers.RunSync(() => GetDocumentInfoAsync(libId, docId, CancellationToken.None));


        /// <summary>
        /// The session is resolved from the library id when the method is called.
        /// </summary>
        public Task<ImanageResponse<IImanageDocumentInfo>> GetDocumentInfoAsync(string libId, string docId, CancellationToken cancellationToken) =>
            WithSessionForAsync(ResolveSessionForLibrary(libId), (token, s) =>
                    _restClient.GetDocumentProfileAsync(token, s.EndpointUrl, libId, docId, cancellationToken),
                    cancellationToken);

        /// <summary>
        /// The container id of a document.
        /// </summary>
        public ImanageResponse<int> GetContainerId(string libId, long documentNumber) =>
            WithSessionFor(libId, (token, s) =>
                _restClient.GetContainerId(token, s.EndpointUrl!, libId, documentNumber));

        /// <summary>
        /// Finds a document <b>by number alone</b>: resolves which library and iManage tenant
        /// <paramref name="docNumber"/> lives in, across all connected sessions.
        /// </summary>
        public ImanageResponse<(ImanageFileDescriptor descriptor, IImanageDocumentInfo info)> LookupDocumentById(
            long docNumber, long? version)
        {
            // Passes instance members as delegates to the static ResolveLookupHits, which keeps
            // the search logic free of instance state.
            return ResolveLookupHits(
                docNumber,
                GetConnectedSessions(),
                TryGetValidToken,
                (session, token, maxHits) => FindDocumentsOnSession(session, token, docNumber, version, maxHits),
                _endpointProvider,
                RegisterLibraryForEndpoint);
        }

        /// <summary>
        /// Searches the given connected sessions for a document. Stops at the second hit
        /// (ambiguity) and turns it into a tenant-less success.
        /// </summary>
        internal static ImanageResponse<(ImanageFileDescriptor Descriptor, IImanageDocumentInfo Info)> ResolveLookupHits(
            long docNumber,
            IReadOnlyList<IImanageSession> sessions,
            Func<IImanageSession, string?> getAccessToken,
            Func<IImanageSession, string, int, ImanageResponse<IReadOnlyList<DocumentLookupHit>>> findDocuments,
            IImanageEndpointProvider endpointProvider,
            Action<string, string> registerLibrary)
        {
            // An empty session list fails at once as "not connected".
            if (sessions.Count == 0)
                return ImanageResponse.Failure<(ImanageFileDescriptor, IImanageDocumentInfo)>("not connected");

            var found = new List<DocumentLookupHit>();
            string? failureMessage = null;
            var sawConnectedSession = false;

            foreach (var session in sessions)
            {
                // Sessions without a token are skipped, and only the first failure message across
                // all sessions is kept.
                var token = getAccessToken(session);
                if (token == null)
                {
                    failureMessage ??= "not connected";
                    continue;
                }

                sawConnectedSession = true;
                try
                {
                    // Asks each session only for the hits still needed to detect ambiguity. With
                    // none found it asks for 2, and after one hit it asks the next session for 1.
                    var response = findDocuments(session, token, 2 - found.Count);

                    if (response is ImanageSuccess<IReadOnlyList<DocumentLookupHit>> success)
                        found.AddRange(success.Result);
                    else if (response is ImanageFailure failure)
                        failureMessage ??= failure.ErrorMessage;
                }
                catch (Exception e)
                {
                    Log.Warn($"Lookup of doc {docNumber} failed on endpoint '{session.EndpointUrl}'", e);
                    failureMessage ??= "operation failed";
                }

                // A second hit is enough to know the number is ambiguous, so later sessions are
                // not queried.
                if (found.Count > 1)
                    break;
            }

            if (found.Count == 0)
            {
                // With no hits, "not found" is returned only when some session was queried and
                // none reported a failure. Otherwise the first failure message is returned, or
                // "not connected" when every session lacked a token.
                return sawConnectedSession && failureMessage is null
                    ? ImanageResponse.Failure<(ImanageFileDescriptor, IImanageDocumentInfo)>($"Document {docNumber} not found in any iManage library")
                    : ImanageResponse.Failure<(ImanageFileDescriptor, IImanageDocumentInfo)>(failureMessage ?? "not connected");
            }

            var hit = found[0];
            // On ambiguity the first hit is returned bare: no library registration, tenant hint or
            // DMS link.
            if (found.Count > 1)
            {
                Log.Warn($"Document {docNumber} matched more than once; resolving without tenant identity");
                return ImanageResponse.Success((hit.Descriptor, hit.Info));
            }

            // A unique hit registers its library against its endpoint and gets that endpoint's
            // tenant hint. It gets a DMS link only when a tenant was found.
            registerLibrary(hit.Descriptor.Library, hit.Endpoint);
            var descriptor = hit.Descriptor.WithTenantHint(
                ImanageTenantHints.ForEndpointKey(endpointProvider, hit.Endpoint));
            if (descriptor.Tenant != null)
                descriptor = WithSessionDmsLink(descriptor, hit.Session);
            return ImanageResponse.Success((descriptor, hit.Info));
        }

        private ImanageResponse<IReadOnlyList<DocumentLookupHit>> FindDocumentsOnSession(
            IImanageSession c, string token, long docNumber, long? version, int maxHits)
        {
            // Lists all libraries, then probes each one for the document with one profile request
            // per library until maxHits is reached.
            if (_restClient.GetLibraries(token, c.EndpointUrl!) is not ImanageSuccess<LibraryInfo[]> libs)
            {
                Log.Warn($"Could not list libraries on endpoint '{c.EndpointUrl}'");
                return ImanageResponse.Failure<IReadOnlyList<DocumentLookupHit>>("Could not list iManage libraries");
            }

            var hits = new List<DocumentLookupHit>();
            foreach (var lib in libs.Result)
            {
                // For example, library L, document 42 and version 3 give "L!42.3", and without a
                // version "L!42".
                var containerIdRelation = version.HasValue ? $"{lib.Id}!{docNumber}.{version}" : $"{lib.Id}!{docNumber}";
                // Any non-success profile response is treated as the document being absent from
                // that library.
                if (_restClient.GetDocumentProfile(token, c.EndpointUrl!, lib.Id, containerIdRelation) is ImanageSuccess<IImanageDocumentInfo> docSuccess)
                {
                    var name = docSuccess.Result.Name + "." + docSuccess.Result.Extension;
                    var libraryId = lib.Id;
                    var documentNumber = docNumber;
                    // The requested version takes precedence; otherwise the profile's version is
                    // used.
                    var descriptor = ImanageFileDescriptor.FromRestDocument(name, libraryId, documentNumber, version ?? docSuccess.Result.Version);
                    // The endpoint is stored in canonical form so it matches the session map keys
                    // when the library is registered.
                    hits.Add(new DocumentLookupHit(descriptor, docSuccess.Result, CanonicalizeEndpointUrl(c.EndpointUrl!), c));
                    if (hits.Count >= maxHits)
                        break;
                }
            }
            return ImanageResponse.Success((IReadOnlyList<DocumentLookupHit>)hits);
        }
        public bool IsEndpointConnected(string? endpointUrl)
        {
            // Compares by canonical key, so any spelling of the same endpoint matches. An invalid
            // URL throws.
            var key = CanonicalizeEndpointUrl(endpointUrl);
            lock (syncRoot)
            {
                return _sessions.TryGetValue(key, out var c) && c.Connected;
            }
        }

        public void DisconnectEndpoint(Uri uri)
        {
            // Removes both map entries under the lock, then clears the endpoint's token state and
            // disposes the session outside it. An unknown endpoint does nothing.
            var endpointKey = CanonicalizeEndpointUrl(uri.AbsoluteUri);
            IImanageSession? sessionToDispose = null;

            lock (syncRoot)
            {
                if (_sessions.TryGetValue(endpointKey, out var s))
                {
                    sessionToDispose = s;
                    _sessions.Remove(endpointKey);
                    _sessionEndpointKeys.Remove(s);
                }
            }

            if (sessionToDispose != null)
            {
                // Clear this endpoint's cached token state too.
                _tokenManager.ClearTokenState(sessionToDispose.EndpointUrl!, sessionToDispose.ClientId!);

                try { sessionToDispose.Dispose(); }
                catch (Exception e)
                {
                    Log.Warn($"Error disposing session for endpoint '{endpointKey}'", e);
                }
            }
        }
        #endregion
    }
}
