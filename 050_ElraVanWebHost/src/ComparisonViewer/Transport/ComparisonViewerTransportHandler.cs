/*
 * Connects the host application to a comparison viewer through a `TransportHost`. Incoming
 * commands are forwarded to the public `Action` fields. Incoming queries go through `Dispatch` to
 * the `Func` fields, which get resolve and reject actions already bound to that query's id.
 * Outgoing state and events are pushed with `PushState` and `PushEvent`.
 * `SubmitRequestAndWaitAsync` pairs an outgoing "request.submit" event with a later incoming
 * "request.complete" query, using `m_pendingRequests` keyed by an incrementing id and a 60-second
 * timeout. The transport lambdas read the callback fields only when a message arrives, so
 * callbacks can be assigned after construction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.WebFrame.Abstractions.Queries;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;

namespace ElraVan.WebHost.ComparisonViewer.Transport
{
    /// <summary>
    /// Subscribers assign the public callback fields. A command or query whose field is still null
    /// at arrival is either dropped (commands) or rejected (queries).
    /// </summary>
    public class ComparisonViewerTransportHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ComparisonViewerTransportHandler));

        private readonly TransportHost m_transport;
        /// <summary>
        /// Holds one completion source per request still waiting for a viewer response. An entry
        /// leaves the map through `TryRemove` in either `ResolveRequest` or the timeout callback,
        /// whichever comes first, so each task is completed by only one of them.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<List<object>>> m_pendingRequests;
        /// <summary>
        /// Advanced only with `Interlocked.Increment`, so the first request id is "1". Concurrent
        /// callers never share an id until the counter wraps past `int.MaxValue` into negative
        /// numbers.
        /// </summary>
        private int m_requestId;
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);

        public Action<string, string> OnLogEvent;           // (message, level)
        public Action<string> OnApplicationException;       // (message)
        public Action<string> OnCursorModeChanged;
        public Action<string> OnViewTypeChanged;
        public Action<bool> OnSyncScrollChanged;
        public Action<string> OnOpenedSidePanelChanged;
        public Action<string> OnPatchPersistedValues;
        public Action<string> OnOpenLink;                    // (url)
        public Action<string, string> OnSaveFile;            // (content, suggestedName)
        /// <summary>
        /// For every query callback, the returned bool is discarded by its dispatch lambda. The
        /// viewer's query is answered only when the callback invokes the resolve (or reject) action
        /// it was given, which may happen later on any thread.
        /// </summary>
        public Func<Action, bool> OnRefreshComparisonAsync;   // query — caller must invoke resolve() when done
        public Func<string, Action, bool> OnNewComparisonWithProfileAsync;   // query: profileName — caller must invoke resolve() when done
        public Func<Action<string[]>, bool> OnGetRedlineProfilesAsync;       // query — resolve with string[] of profile IDs
        public Func<RunComparisonOptions, Action, bool> OnRunComparisonWithOptionsAsync;
        public Func<Action<SideBySideViewLinks>, Action<string>, bool> OnPrepareSideBySideAsync;  // query — resolve with SideBySideViewLinks; reject on failure
        public Func<Action<DocumentSourcesInfo>, bool> OnGetCurrentDocumentSourcesAsync;   // query — resolve with DocumentSourcesInfo
        public Func<Action<NewerVersionsInfo>, bool> OnCheckNewerVersionsAvailableAsync;  // query — resolve with NewerVersionsInfo
        public Func<Action<ComparisonDocumentInfo>, bool> OnGetComparisonDocumentInfoAsync;   // query — resolve with ComparisonDocumentInfo
        public Func<Action<bool>, bool> OnCancelCurrentComparisonAsync;   // query — resolve with success flag
        public Func<TriggerNextStepRequest, Action, bool> OnTriggerNextStepAsync;   // query — resolve after step completes
        /// <summary>
        /// Kept as a field rather than calling `ResolveRequest` directly. The "request.complete"
        /// handler reads it through `?.`, so it is a no-op until the constructor assigns it.
        /// </summary>
        private Action<string, List<object>> OnRequestComplete;

        public ComparisonViewerTransportHandler(TransportHost transport)
        {
            m_pendingRequests = new ConcurrentDictionary<string, TaskCompletionSource<List<object>>>();
            m_transport = transport;
            RegisterHandlers();
            // Assigned after `RegisterHandlers`. A "request.complete" arriving in between would
            // still be acknowledged, but it would match no pending request.
            OnRequestComplete = ResolveRequest;
        }

        private void RegisterHandlers()
        {
            // Commands from viewer
            m_transport.OnCommand("app.exception", payload =>
            {
                // A null payload becomes an empty string, so subscribers never receive null here.
                var message = payload?.ToString() ?? "";
                Log.Error("ComparisonViewer exception: " + message);
                OnApplicationException?.Invoke(message);
            });
            m_transport.OnCommand("log.event", payload =>
            {
                // A missing payload yields null, and the log event is silently dropped.
                var log = payload?.ToObject<LogEventPayload>();
                if (log != null)
                    OnLogEvent?.Invoke(log.Message, log.Level);
            });
            m_transport.OnCommand("viewer.cursorModeChanged", payload => OnCursorModeChanged?.Invoke(payload?.ToString() ?? ""));
            m_transport.OnCommand("viewer.viewTypeChanged", payload => OnViewTypeChanged?.Invoke(payload?.ToString() ?? ""));
            // A missing payload is reported as `false`.
            m_transport.OnCommand("viewer.syncScrollChanged", payload => OnSyncScrollChanged?.Invoke(payload?.ToObject<bool>() ?? false));
            m_transport.OnCommand("viewer.openedSidePanelChanged", payload => OnOpenedSidePanelChanged?.Invoke(payload?.ToString() ?? ""));
            m_transport.OnCommand("viewer.patchPersistedValues", payload => OnPatchPersistedValues?.Invoke(payload?.ToString() ?? ""));
            m_transport.OnCommand("action.openLink", payload => OnOpenLink?.Invoke(payload?.ToString() ?? ""));
            m_transport.OnCommand("action.saveFile", payload =>
            {
                var data = payload?.ToObject<SaveFilePayload>();
                if (data != null)
                    OnSaveFile?.Invoke(data.Content, data.SuggestedName);
            });

            // Queries from viewer
            m_transport.OnQuery("comparison.refresh", (queryId, _) =>
            {
                // The refresh query resolves with a null result, only once the callback reports
                // completion.
                Dispatch(queryId, "comparison.refresh", OnRefreshComparisonAsync,
                    handler => handler(() => m_transport.ResolveQuery(queryId, null)));
            });
            m_transport.OnQuery("comparison.newWithProfile", (queryId, payload) =>
            {
                // The profile name is taken as the payload's string form, or "" when absent.
                var profileName = payload?.ToString() ?? "";
                Dispatch(queryId, "comparison.newWithProfile", OnNewComparisonWithProfileAsync,
                    handler => handler(profileName, () => m_transport.ResolveQuery(queryId, null)));
            });
            m_transport.OnQuery("comparison.getRedlineProfiles", (queryId, _) =>
            {
                Dispatch(queryId, "comparison.getRedlineProfiles", OnGetRedlineProfilesAsync,
                    handler => handler(profiles => m_transport.ResolveQuery(queryId, profiles)));
            });
            m_transport.OnQuery("comparison.runWithOptions", (queryId, payload) =>
            {
                // The payload is validated before dispatch, so the callback never receives null
                // options and the viewer gets a specific error message instead.
                var options = payload?.ToObject<RunComparisonOptions>();
                if (options == null)
                {
                    m_transport.RejectQuery(queryId, "Invalid or missing payload for comparison.runWithOptions");
                    return;
                }
                Dispatch(queryId, "comparison.runWithOptions", OnRunComparisonWithOptionsAsync,
                    handler => handler(options, () => m_transport.ResolveQuery(queryId, null)));
            });
            m_transport.OnQuery("comparison.prepareSideBySide", (queryId, _) =>
            {
                // The context is disposed on every path: immediately when no callback exists,
                // otherwise inside whichever of resolve or reject the callback calls.
                var queryCtx = QueryContext.Start(queryId, "comparison.prepareSideBySide", m_transport);
                // Without a callback, `Dispatch` rejects without invoking anything, so neither
                // lambda below would run to dispose the context.
                if (OnPrepareSideBySideAsync == null)
                    queryCtx.Dispose();
                Dispatch(queryId, "comparison.prepareSideBySide", OnPrepareSideBySideAsync,
                    handler => handler(links =>
                    {
                        // Disposed before the query is resolved or rejected, so the context ends
                        // before the viewer sees the answer.
                        queryCtx.Dispose();
                        m_transport.ResolveQuery(queryId, links);
                    },
                    error =>
                    {
                        queryCtx.Dispose();
                        m_transport.RejectQuery(queryId, error);
                    }));
            });
            m_transport.OnQuery("comparison.getCurrentDocumentSources", (queryId, _) =>
            {
                Dispatch(queryId, "comparison.getCurrentDocumentSources", OnGetCurrentDocumentSourcesAsync,
                    handler => handler(sources => m_transport.ResolveQuery(queryId, sources)));
            });
            m_transport.OnQuery("comparison.checkNewerVersionsAvailable", (queryId, _) =>
            {
                Dispatch(queryId, "comparison.checkNewerVersionsAvailable", OnCheckNewerVersionsAvailableAsync,
                    handler => handler(info => m_transport.ResolveQuery(queryId, info)));
            });
            m_transport.OnQuery("comparison.getDocumentInfo", (queryId, _) =>
            {
                Dispatch(queryId, "comparison.getDocumentInfo", OnGetComparisonDocumentInfoAsync,
                    handler => handler(info => m_transport.ResolveQuery(queryId, info)));
            });
            m_transport.OnQuery("comparison.cancel", (queryId, _) =>
            {
                Dispatch(queryId, "comparison.cancel", OnCancelCurrentComparisonAsync,
                    handler => handler(success => m_transport.ResolveQuery(queryId, success)));
            });
            m_transport.OnQuery("nextSteps.trigger", (queryId, payload) =>
            {
                // As with `runWithOptions`, a missing payload is rejected here and the callback is
                // never invoked.
                var request = payload?.ToObject<TriggerNextStepRequest>();
                if (request == null)
                {
                    m_transport.RejectQuery(queryId, "Invalid or missing payload for nextSteps.trigger");
                    return;
                }
                Dispatch(queryId, "nextSteps.trigger", OnTriggerNextStepAsync,
                    handler => handler(request, () => m_transport.ResolveQuery(queryId, null)));
            });

            // Request completion
            m_transport.OnQuery("request.complete", (queryId, payload) =>
            {
                // This query is how the viewer answers `SubmitRequestAndWaitAsync`. The viewer's
                // own query id is distinct from the `RequestId` carried inside the payload.
                var completePayload = payload?.ToObject<RequestCompletePayload>();
                if (completePayload == null)
                {
                    Log.Warn("Received request.complete with invalid payload");
                    // Even an unreadable payload is acknowledged, so the viewer's query is not
                    // left waiting. Only the pending request stays open, until its timeout.
                    m_transport.ResolveQuery(queryId, null);
                    return;
                }
                // Completes the matching pending request first, then acknowledges the viewer's
                // query with a null result.
                OnRequestComplete?.Invoke(completePayload.RequestId, completePayload.Data);
                m_transport.ResolveQuery(queryId, null);
            });
        }

        // Outbound commands
        public void SetSyncScroll(bool value) => m_transport.PushState("viewer.syncScroll", value);

        public void SetOperationListOpen(bool value) => m_transport.PushState("viewer.operationListOpen", value);

        public void SetHelpOpen(bool value) => m_transport.PushState("viewer.helpOpen", value);

        /// <summary>
        /// The enum travels as its camelCase name, not its numeric value.
        /// </summary>
        public void SetViewType(EViewType value) => m_transport.PushState("viewer.viewType", ToJsValue(value));

        public void SetNextSteps(object nextSteps) => m_transport.PushState("viewer.nextSteps", nextSteps);

        public void SetDocument(EDocumentContext documentContext, string link, bool isPlaceholder, bool reloadMountedPages)
        {
            // The anonymous object's property names are the keys sent to the viewer, so renaming a
            // local or property changes the message shape.
            m_transport.PushEvent("document.set", new
            {
                documentContext = ToJsValue(documentContext), link, isPlaceholder, reloadMountedPages
            });
        }

        public void SetData(EDataLinkKey dataFormat, string link)
        {
            m_transport.PushEvent("data.set", new
            {
                dataFormat = ToJsValue(dataFormat), link
            });
        }

        public void SetScrollMap(EDocumentContextPair documentContextPair, string link)
        {
            m_transport.PushEvent("scrollMap.set", new { documentContextPair = ToJsValue(documentContextPair), link });
        }

        /// <summary>
        /// Page indexes are sent as doubles, exactly as the caller supplies them.
        /// </summary>
        public void SetChangedPageIndexes(EDocumentContext documentContext, List<double> changedPageIndexes)
        {
            m_transport.PushEvent("changedPages.set",
                new { documentContext = ToJsValue(documentContext), changedPageIndexes });
        }

        public void ToggleDebugTools() => m_transport.PushEvent("debug.toggle", null);

        public void SetDebugTools(bool enabled) => m_transport.PushEvent("debug.set", new { enabled });

        /// <summary>
        /// Sends without registering anything. A later "request.complete" for this id is logged and
        /// ignored unless it came through `SubmitRequestAndWaitAsync`.
        /// </summary>
        public void SubmitRequest(string requestId, string value) =>
            m_transport.PushEvent("request.submit", new { requestId, value });

        public void SelectChanges(string[] operationIds) => m_transport.PushEvent("changes.select", new { operationIds });

        /// <summary>
        /// Resolves the handler and invokes it, or rejects the query with a clear error if no
        /// handler is wired. Used by every query registration to avoid trapping the promise when
        /// the host plugin hasn't implemented the capability.
        /// </summary>
        private void Dispatch<THandler>(string queryId, string name, THandler handler, Action<THandler> invoke)
            where THandler : class
        {
            // Rejecting here gives the viewer an error naming the query, e.g. "No handler wired
            // for comparison.cancel".
            if (handler == null)
            {
                m_transport.RejectQuery(queryId, "No handler wired for " + name);
                return;
            }
            invoke(handler);
        }

        /// <summary>
        /// Converts enum to camelCase string for JS.
        /// </summary>
        private static string ToJsValue<TEnum>(TEnum value) where TEnum : Enum
        {
            // `ToString` gives the member name, or digits for an undefined value. Example: a value
            // printing "NewDocument" is sent as "newDocument", while "5" stays "5".
            string str = value.ToString();
            // The guard covers an empty string, so `str[0]` is only read when at least one
            // character exists.
            return string.IsNullOrEmpty(str) ? "" : char.ToLowerInvariant(str[0]) + str.Substring(1);
        }

        /// <summary>
        /// Submits a request to the viewer and returns a Task that completes when the viewer responds.
        /// Automatically times out after RequestTimeout if no response is received.
        /// Thread-safe; multiple requests can be in flight simultaneously.
        /// </summary>
        /// <param name="value">The request payload to submit.</param>
        /// <returns>A Task that completes with the list of result objects from the viewer, or faults with TimeoutException.</returns>
        public async Task<List<object>> SubmitRequestAndWaitAsync(string value)
        {
            // The id is formatted with the invariant culture so its text matches what the viewer
            // echoes back in "request.complete".
            var requestId = Interlocked.Increment(ref m_requestId).ToString(CultureInfo.InvariantCulture);
            var tcs = new TaskCompletionSource<List<object>>();
            // Registered before the event is sent, so even an immediate response finds its entry.
            m_pendingRequests[requestId] = tcs;

            // `value` must be non-null, because its `Length` is read here. A 250-character value
            // is logged as its first 200 characters plus "...".
            var shortValue = value.Length > 200 ? value[..200] + "..." : value;
            Log.Info($"Submitting request {requestId}: {shortValue}");

            SubmitRequest(requestId, value);

            // The `using` declarations live until the method returns after the await. The timer
            // can therefore fire while waiting, and disposing the registration afterwards prevents
            // a late callback.
            using var timeoutCts = new CancellationTokenSource(RequestTimeout);
            using var registration = timeoutCts.Token.Register(() =>
            {
                // Removing the entry before faulting the task means a response arriving after the
                // timeout finds nothing and is ignored.
                if (m_pendingRequests.TryRemove(requestId, out var stalePendingRequest))
                {
                    Log.Warn($"Request {requestId} timed out after {RequestTimeout.TotalSeconds}s");
                    stalePendingRequest.TrySetException(new TimeoutException(
                        $"Viewer request '{shortValue}' timed out after {RequestTimeout.TotalSeconds}s"));
                }
            });

            // Completes with the viewer's data, which may be null, or throws the
            // `TimeoutException` set above.
            return await tcs.Task;
        }

        /// <summary>
        /// Resolves a pending request with the viewer's result data.
        /// Called when the viewer sends a 'request.complete' response.
        /// Thread-safe; silently ignores unknown or already-completed requests.
        /// </summary>
        /// <param name="requestId">The request ID from the original submission.</param>
        /// <param name="data">The list of result objects from the viewer (may be null).</param>
        private void ResolveRequest(string requestId, List<object> data)
        {
            // Logged before the lookup, so the message appears even for unknown or already
            // timed-out ids.
            Log.Info($"Request {requestId} completed");

            if (m_pendingRequests.TryRemove(requestId, out var tcs))
            {
                // `SetResult` cannot meet an already-completed task, because the timeout path only
                // completes tasks it removed itself. The awaiting continuation may run inline on
                // this thread, since the source was created without asynchronous-continuation
                // options.
                tcs.SetResult(data);
            }
        }
    }
}
