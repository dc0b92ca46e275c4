using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lornetec.WebFrame;

namespace Lornetec.WebFrame.Transport
{
    /// <summary>
    /// Event arguments for log events from JavaScript.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public string Message { get; }
        public string Level { get; }

        public LogEventArgs(string message, string level)
        {
            Message = message;
            Level = level;
        }
    }

    /// <summary>
    /// Event arguments for error events.
    /// </summary>
    public class TransportErrorEventArgs : EventArgs
    {
        public string Message { get; }
        public string Source { get; }

        public TransportErrorEventArgs(string message, string source)
        {
            Message = message;
            Source = source;
        }
    }

    /// <summary>
    /// Manages JS↔C# transport between the browser and C#.
    /// Decouples message routing from UI behavior.
    /// </summary>
    public class TransportHost : IDisposable
    {
        /// <summary>
        /// Routes parsed script messages to built-in or registered handlers and builds script calls
        /// for state, events and query replies.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(TransportHost));
        private readonly Action<string> executeScript;
        private readonly Dictionary<string, Action<JToken>> commandHandlers = new Dictionary<string, Action<JToken>>();
        private readonly Dictionary<string, Action<string, JToken>> queryHandlers = new Dictionary<string, Action<string, JToken>>();
        /// <summary>
        /// Volatile because it is set while handling messages and read through IsReady from other
        /// threads.
        /// </summary>
        private volatile bool isReady;
        private readonly Timer heartbeatTimer;
        /// <summary>
        /// Guarded by heartbeatLock; the timer thread and register or unregister calls touch it
        /// concurrently.
        /// </summary>
        private readonly List<Action> heartbeatHandlers = new List<Action>();
        private readonly object heartbeatLock = new object();
        private bool isDisposed;

        /// <summary>
        /// Event fired when JavaScript sends 'app.ready' command.
        /// </summary>
        public event EventHandler OnAppReady;

        /// <summary>
        /// Event fired when JavaScript sends 'app.log' command.
        /// </summary>
        public event EventHandler<LogEventArgs> OnLogEvent;

        /// <summary>
        /// Event fired when JavaScript sends 'app.error' command.
        /// </summary>
        public event EventHandler<TransportErrorEventArgs> OnError;

        /// <summary>
        /// Event fired when JavaScript subscribes to an event.
        /// </summary>
        public event EventHandler<string> OnSubscribe;

        /// <summary>
        /// Event fired when JavaScript unsubscribes from an event.
        /// </summary>
        public event EventHandler<string> OnUnsubscribe;

        /// <summary>
        /// Creates a new TransportHost with the specified script execution callback.
        /// </summary>
        /// <param name="executeScript">Action to execute JavaScript code in the browser.</param>
        public TransportHost(Action<string> executeScript)
        {
            // Every push goes through this callback; the host never touches the browser itself.
            this.executeScript = executeScript;
            
            // Setup heartbeat timer (fires every 5 seconds)
            heartbeatTimer = new Timer(
                callback: HeartbeatCallback,
                state: null,
                dueTime: 5000,
                period: 5000
            );
        }

        /// <summary>
        /// Runs on a thread-pool thread every 5 seconds, starting 5 seconds after construction.
        /// </summary>
        private void HeartbeatCallback(object state)
        {
            Action[] handlersToCall;
            lock (heartbeatLock)
            {
                if (isDisposed) return;
                // Handlers are copied under the lock and run outside it, so a handler can
                // unregister itself without deadlocking or changing the list mid-iteration.
                handlersToCall = heartbeatHandlers.ToArray();
            }

            foreach (var handler in handlersToCall)
            {
                try
                {
                    // One failing handler is logged and skipped; the rest still run on this tick.
                    handler();
                }
                catch (Exception ex)
                {
                    log.Warn($"Heartbeat handler error: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Returns an action that removes this handler. Registering the same delegate twice adds it
        /// twice, and each remover takes out one copy.
        /// </summary>
        internal Action RegisterHeartbeat(Action handler)
        {
            lock (heartbeatLock)
            {
                heartbeatHandlers.Add(handler);
            }

            return () =>
            {
                lock (heartbeatLock)
                {
                    heartbeatHandlers.Remove(handler);
                }
            };
        }

        /// <summary>
        /// Registers a handler for a specific command from JavaScript.
        /// </summary>
        /// <param name="commandName">The command name (e.g., "wordapp.exportToRequest").</param>
        /// <param name="handler">The handler to invoke with the command payload.</param>
        public void OnCommand(string commandName, Action<JToken> handler)
        {
            // A later registration under the same name replaces the earlier handler. Names
            // "app.ready", "app.log" and "app.error" are handled before this table, so handlers
            // registered under them never run.
            commandHandlers[commandName] = handler;
        }

        /// <summary>
        /// Registers a handler for a specific query from JavaScript.
        /// </summary>
        /// <param name="queryName">The query name (e.g., "wordapp.getDataProperty").</param>
        /// <param name="handler">The handler to invoke with queryId and payload.</param>
        public void OnQuery(string queryName, Action<string, JToken> handler)
        {
            // A later registration under the same name replaces the earlier one.
            queryHandlers[queryName] = handler;
        }

        internal IReadOnlyCollection<string> GetRegisteredCommandNamesForTesting()
        {
            return commandHandlers.Keys.ToArray();
        }

        internal IReadOnlyCollection<string> GetRegisteredQueryNamesForTesting()
        {
            return queryHandlers.Keys.ToArray();
        }

        /// <summary>
        /// Handles incoming messages from JavaScript.
        /// This method is called by CefBridge.
        /// </summary>
        public void HandleMessage(string json)
        {
            try
            {
                var msg = JObject.Parse(json);
                var type = msg["type"]?.ToString();

                if (type == "batch")
                {
                    var messages = msg["messages"] as JArray;
                    if (messages != null)
                    {
                        log.Debug($"TransportHost: Processing batch of {messages.Count} messages");
                        // Batch items run in array order. Non-object items are skipped, and an
                        // exception in one item stops the remaining items.
                        foreach (var item in messages)
                        {
                            if (item is JObject innerMsg)
                            {
                                ProcessMessage(innerMsg);
                            }
                        }
                    }
                    // A batch with no "messages" array is ignored without processing anything.
                    return;
                }

                ProcessMessage(msg);
            }
            catch (Exception ex)
            {
                log.Error("Error handling transport message: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// "type" selects the route; a missing or unknown type is only logged.
        /// </summary>
        private void ProcessMessage(JObject msg)
        {
            var type = msg["type"]?.ToString();
            var name = msg["name"]?.ToString();
            
            log.Debug($"TransportHost received message: type={type}, name={name}");

            switch (type)
            {
                case "command":
                    HandleCommand(name, msg["payload"]);
                    break;
                case "query":
                    var queryId = msg["queryId"]?.ToString();
                    HandleQuery(name, queryId, msg["payload"]);
                    break;
                case "subscribe":
                    HandleSubscribe(name);
                    break;
                case "unsubscribe":
                    HandleUnsubscribe(name);
                    break;
                default:
                    log.Warn("Unknown message type: " + type);
                    break;
            }
        }

        /// <summary>
        /// Handles a command from JavaScript.
        /// </summary>
        private void HandleCommand(string name, JToken payload)
        {
            // Commands with no name are dropped silently.
            if (string.IsNullOrEmpty(name))
                return;

            log.Debug($"Handling command: {name}");

            // Handle built-in commands
            switch (name)
            {
                case "app.ready":
                    // The flag is set before the event fires, so handlers of OnAppReady already
                    // see IsReady as true.
                    isReady = true;
                    OnAppReady?.Invoke(this, EventArgs.Empty);
                    return;
                case "app.log":
                    // The level defaults to "info" and the message to an empty string when either
                    // field is missing.
                    var logMessage = payload?["message"]?.ToString() ?? "";
                    var logLevel = payload?["level"]?.ToString() ?? "info";
                    OnLogEvent?.Invoke(this, new LogEventArgs(logMessage, logLevel));
                    return;
                case "app.error":
                    // The whole payload is used as text, so an object payload becomes its JSON.
                    var errorMessage = payload?.ToString() ?? "Unknown error";
                    log.Error("JavaScript error: " + errorMessage);
                    OnError?.Invoke(this, new TransportErrorEventArgs(errorMessage, "javascript"));
                    return;
            }

            // Handle registered command handlers
            if (commandHandlers.TryGetValue(name, out var handler))
            {
                // The payload may be null when the message has no "payload" field.
                handler(payload);
                return;
            }

            log.Warn("Unhandled command: " + name);
        }

        /// <summary>
        /// Handles a query from JavaScript.
        /// </summary>
        private void HandleQuery(string name, string queryId, JToken payload)
        {
            // Without an id there is no way to reply, so the query is neither resolved nor
            // rejected.
            if (string.IsNullOrEmpty(queryId))
            {
                log.Warn("Query without queryId: " + name);
                return;
            }

            // Handle registered query handlers
            if (!string.IsNullOrEmpty(name) && queryHandlers.TryGetValue(name, out var handler))
            {
                // The handler owns the reply and must later call ResolveQuery or RejectQuery with
                // this id.
                handler(queryId, payload);
                return;
            }

            // No handler found - respond with error
            log.Warn("Unhandled query: " + name);
            // Unknown or unnamed queries are rejected right away so the script side is not left
            // waiting.
            RejectQuery(queryId, $"Query '{name}' not implemented");
        }

        /// <summary>
        /// Handles a subscription request from JavaScript.
        /// </summary>
        private void HandleSubscribe(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            log.Debug($"Subscription requested: {name}");
            // Subscribe and unsubscribe only raise events; this class keeps no list of
            // subscriptions.
            OnSubscribe?.Invoke(this, name);
        }

        /// <summary>
        /// Handles an unsubscription request from JavaScript.
        /// </summary>
        private void HandleUnsubscribe(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            log.Debug($"Unsubscription requested: {name}");
            OnUnsubscribe?.Invoke(this, name);
        }

        /// <summary>
        /// Pushes state to JavaScript.
        /// Call this whenever C# state changes.
        /// </summary>
        public void PushState(string stateName, object value)
        {
            // The value is serialized to a JSON string and then quoted again, so the script
            // receives a string holding JSON, e.g. {"a":1} arrives as "{\"a\":1}".
            var serializedValue = SerializeTransportValue(value);
            // The optional chaining makes the call a no-op if the page has not defined
            // window.transport yet.
            var js = $"window.transport?.pushState({BundleUtils.Stringify(stateName)}, {BundleUtils.Stringify(serializedValue)});";
            executeScript(js);
        }

        /// <summary>
        /// Pushes an event to JavaScript.
        /// Call this for any push event (button clicks, selection changes, etc.).
        /// </summary>
        public void PushEvent(string eventName, object payload = null)
        {
            // A null payload serializes to "null" and is then passed on as the string "null".
            var serializedPayload = SerializeTransportValue(payload);
            var js = $"window.transport?.pushEvent({BundleUtils.Stringify(eventName)}, {BundleUtils.Stringify(serializedPayload)});";
            executeScript(js);
        }

        /// <summary>
        /// Resolves a query from JavaScript.
        /// Call this from query handlers after performing the requested operation.
        /// </summary>
        public void ResolveQuery(string queryId, object result)
        {
            var serializedResult = SerializeTransportValue(result);
            // Like other pushes, the result arrives in script as a JSON string that needs parsing.
            var js = $"window.transport?.resolveQuery({BundleUtils.Stringify(queryId)}, {BundleUtils.Stringify(serializedResult)});";
            executeScript(js);
        }

        private static string SerializeTransportValue(object value)
        {
            return BundleUtils.SerializeCamelCase(value);
        }

        /// <summary>
        /// Rejects a query from JavaScript with an error.
        /// </summary>
        public void RejectQuery(string queryId, string error)
        {
            // The error text goes in as a plain quoted string, not a double-encoded JSON value.
            var js = $"window.transport?.rejectQuery({BundleUtils.Stringify(queryId)}, {BundleUtils.Stringify(error)});";
            executeScript(js);
        }

        /// <summary>
        /// Signals that C# is ready for JavaScript to start.
        /// Call this after WebFrame is fully initialized.
        /// </summary>
        public void SetReady()
        {
            var js = "window.transport?.setReady();";
            executeScript(js);
        }

        /// <summary>
        /// Pushes an error to JavaScript via the standard error pathway.
        /// </summary>
        public void PushError(string message, string source = "csharp")
        {
            // The local event fires before the script push, so local listeners see the error even
            // if the script call fails.
            log.Error($"Pushing error to JavaScript: {message} (source: {source})");
            
            // Also fire local event
            OnError?.Invoke(this, new TransportErrorEventArgs(message, source));
            
            // Push to JavaScript
            PushEvent("app.error", new { message, source });
        }

        /// <summary>
        /// Gets whether JavaScript has signaled readiness.
        /// </summary>
        public bool IsReady => isReady;

        /// <summary>
        /// Disposes the transport host and stops the heartbeat timer.
        /// </summary>
        public void Dispose()
        {
            // Disposing twice is harmless; the flag under the lock lets only the first call stop
            // the timer.
            GC.SuppressFinalize(this);
            
            lock (heartbeatLock)
            {
                if (isDisposed) return;
                // Set under the same lock the heartbeat checks, so no copy of the handler list is
                // taken once disposal starts.
                isDisposed = true;
            }

            heartbeatTimer.Dispose();
            log.Debug("TransportHost disposed");
        }
    }
}
