using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.FrontendBundle.Transport
{
    /// <summary>
    /// Browser-agnostic message transport handler.
    /// This class handles all incoming messages from the JavaScript transport
    /// and provides methods to push state and resolve queries back to JavaScript.
    /// </summary>
    public class TransportHost
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly Action<string> _executeScript;
        /// <summary>
        /// Handlers run in registration order. The first one that returns true claims the message,
        /// and later ones are skipped.
        /// </summary>
        private readonly List<Func<string, JToken?, bool>> _commandHandlers;
        private readonly List<Func<string, string, JToken?, bool>> _queryHandlers;

        /// <summary>
        /// Set only when the page sends app.ready and never reset.
        /// </summary>
        private bool _isReady = false;

        /// <summary>
        /// Fired when the JavaScript bridge signals it's ready (also available via IsReady property).
        /// </summary>
        public event EventHandler? OnAppReady;

        /// <summary>
        /// Fired when a js log event needs to be logged, specifically
        /// errors that come from within the UI.
        /// </summary>
        public event EventHandler<LogEventArgs>? OnLogEvent;

        /// <summary>
        /// Fired when JavaScript subscribes to state notifications.
        /// </summary>
        public event EventHandler<string>? OnSubscribe;

        /// <summary>
        /// Fired when JavaScript unsubscribes from state notifications.
        /// </summary>
        public event EventHandler<string>? OnUnsubscribe;

        /// <summary>
        /// Create a new transport host.
        /// </summary>
        /// <param name="executeScript">Function to execute JavaScript code in the browser</param>
        public TransportHost(Action<string> executeScript)
        {
            _commandHandlers = new List<Func<string, JToken?, bool>>();
            _queryHandlers = new List<Func<string, string, JToken?, bool>>();
            _executeScript = executeScript;
        }

        /// <summary>
        /// Add a command handler. Called when JavaScript sends a command.
        /// </summary>
        public void AddCommandHandler(Func<string, JToken?, bool> handler)
        {
            _commandHandlers.Add(handler);
        }

        /// <summary>
        /// Add a query handler. Called when JavaScript sends a query.
        /// </summary>
        public void AddQueryHandler(Func<string, string, JToken?, bool> handler)
        {
            _queryHandlers.Add(handler);
        }

        /// <summary>
        /// Handle an incoming message from JavaScript.
        /// </summary>
        public void HandleMessage(string json)
        {
            try
            {
                // Any parse or handler exception is caught below and only logged. No reply is
                // sent, so a query whose handler throws is neither resolved nor rejected.
                var message = JObject.Parse(json);

                // A batch is unpacked one level. Non-object entries are skipped, and a batch
                // nested inside a batch reaches ProcessMessage and is logged as an unknown type.
                if (message["type"]?.ToString() == "batch")
                {
                    if (message["messages"] is JArray messages)
                    {
                        log.Info($"TransportHost: Processing batch of {messages.Count} messages");
                        foreach (var item in messages)
                        {
                            if (item is JObject batchedMessage)
                                ProcessMessage(batchedMessage);
                        }
                    }
                    return;
                }

                ProcessMessage(message);
            }
            catch (Exception ex)
            {
                log.Error($"Error handling transport message: {ex.Message}", ex);
            }
        }

        private void ProcessMessage(JObject message)
        {
            var type = message["type"]?.ToString();

            // Debug logging to trace message handling
            var messageName = message["name"]?.ToString();

            log.Debug($"TransportHost received message: type={type}, name={messageName}");

            switch (type)
            {
                case "command":
                    // A missing name arrives as null here. HandleCommand and the subscribe
                    // handlers drop it, while HandleQuery passes it to the handlers.
                    HandleCommand(messageName!, message["payload"]);
                    break;
                case "query":
                    HandleQuery(messageName!, message["queryId"]?.ToString()!, message["payload"]);
                    break;
                case "subscribe":
                    HandleSubscribe(messageName!);
                    break;
                case "unsubscribe":
                    HandleUnsubscribe(messageName!);
                    break;
                default:
                    log.Warn($"Unknown message type: {type}");
                    break;
            }
        }

        private void HandleCommand(string name, JToken? payload)
        {
            if (string.IsNullOrEmpty(name))
                return;

            log.Debug($"Handling command: {name}");

            // Handle transport-level commands
            switch (name)
            {
                case "app.ready":
                    log.Info("TransportHost: Received app.ready command from JavaScript");
                    _isReady = true;
                    OnAppReady?.Invoke(this, EventArgs.Empty);
                    return;

                case "app.log":
                    {
                        // A missing message becomes an empty string and a missing level becomes
                        // info.
                        var logMessage = payload?["message"]?.ToString() ?? "";
                        var level = payload?["level"]?.ToString() ?? "info";
                        OnLogEvent?.Invoke(this, new LogEventArgs(logMessage, level));
                        return;
                    }

                case "app.error":
                    {
                        // The whole payload is logged, not a single field. An absent payload logs
                        // as Unknown error.
                        var errorMessage = payload?.ToString() ?? "Unknown error";
                        log.Error($"JavaScript error: {errorMessage}");
                        return;
                    }
            }

            // Let registered handlers process the command
            foreach (var handler in _commandHandlers)
            {
                if (handler(name, payload))
                    return;
            }

            // Unhandled commands get no reply to the page, unlike unhandled queries.
            log.Warn($"Unhandled command: {name}");
        }

        private void HandleQuery(string name, string queryId, JToken? payload)
        {
            // Without an id the page cannot match a reply, so nothing is sent back.
            if (string.IsNullOrEmpty(queryId))
            {
                log.Warn($"Query without queryId: {name}");
                return;
            }

            // Let registered handlers process the query
            foreach (var handler in _queryHandlers)
            {
                // A handler that returns true takes over the obligation to call ResolveQuery or
                // RejectQuery with this queryId.
                if (handler(name, queryId, payload))
                    return;
            }

            log.Warn($"Unhandled query: {name}");
            // Rejecting the query lets the page's pending query fail instead of waiting
            // indefinitely.
            RejectQuery(queryId, $"Query '{name}' not implemented");
        }

        private void HandleSubscribe(string stateName)
        {
            if (string.IsNullOrEmpty(stateName))
                return;

            log.Debug($"Subscription requested: {stateName}");
            OnSubscribe?.Invoke(this, stateName);
        }

        private void HandleUnsubscribe(string stateName)
        {
            if (string.IsNullOrEmpty(stateName))
                return;

            log.Debug($"Unsubscription requested: {stateName}");
            OnUnsubscribe?.Invoke(this, stateName);
        }

        /// <summary>
        /// Push a state update to JavaScript subscribers.
        /// </summary>
        public void PushState(string stateName, object value)
        {
            if (stateName == "general.availableLanguages")
            {
                var count = value is System.Collections.IEnumerable enumerable ? enumerable.Cast<object>().Count() : 0;
                log.Info($"TransportHost.PushState: {stateName} = {count} languages");
            }

            // The value is serialized to JSON and then stringified again, so the page receives a
            // JSON string literal that it has to parse itself. Property names keep their .NET
            // casing here, unlike Stringify's camel case.
            var json = JsonConvert.SerializeObject(value);
            // The optional call makes the script a no-op when the page has not yet defined
            // window.transport. The update is then lost, not queued.
            var script = $"window.transport?.pushState({BundleUtils.Stringify(stateName)}, {BundleUtils.Stringify(json)});";
            _executeScript(script);
        }

        /// <summary>
        /// Push an event to JavaScript.
        /// </summary>
        public void PushEvent(string eventName, object? payload = null)
        {
            // A null payload is sent as the JSON text null.
            var json = JsonConvert.SerializeObject(payload);
            var script = $"window.transport?.pushEvent({BundleUtils.Stringify(eventName)}, {BundleUtils.Stringify(json)});";
            _executeScript(script);
        }

        /// <summary>
        /// Resolve a query response to JavaScript.
        /// </summary>
        public void ResolveQuery(string queryId, object? result)
        {
            var json = JsonConvert.SerializeObject(result);
            var script = $"window.transport?.resolveQuery({BundleUtils.Stringify(queryId)}, {BundleUtils.Stringify(json)});";
            _executeScript(script);
        }

        /// <summary>
        /// Reject a query with an error.
        /// </summary>
        public void RejectQuery(string queryId, string error)
        {
            // The error goes through as a plain string literal and is not double-encoded like
            // resolved results.
            var script = $"window.transport?.rejectQuery({BundleUtils.Stringify(queryId)}, {BundleUtils.Stringify(error)});";
            _executeScript(script);
        }

        /// <summary>
        /// Signal to the JavaScript bridge that all handlers are registered and it's safe to process messages.
        /// This should be called after all command, query, and subscription handlers have been registered.
        /// </summary>
        public void SetReady()
        {
            log.Info("TransportHost.SetReady: Signaling to JavaScript that bridge is ready");
            var script = "window.transport?.setReady();";
            _executeScript(script);
        }

        /// <summary>
        /// Check if the JavaScript bridge has signaled it's ready.
        /// </summary>
        public bool IsReady => _isReady;
    }
}
