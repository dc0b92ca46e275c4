/*
 * Carries messages between a JavaScript frontend and .NET code. Incoming JSON strings, such as
 * those CefBridge.Send forwards, are parsed in HandleMessage, unwrapped if they are a batch, and
 * dispatched by their type field to commands, queries, subscribe or unsubscribe. The app.ready,
 * app.log and app.error commands are handled internally, and other names go to handlers registered
 * with OnCommand and OnQuery. Outgoing calls build a window.transport script whose arguments are
 * JSON string literals and hand it to the executeScript delegate. A timer also runs registered
 * heartbeat handlers every five seconds until Dispose.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Lornetec.WebFrame.Abstractions.Transport;

/// <summary>
/// Main transport host that provides bidirectional communication between JavaScript and native code.
/// </summary>
public class TransportHost : IWebFrameTransport, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(TransportHost));
    /// <summary>
    /// Every outgoing script is passed to this delegate as one complete string.
    /// </summary>
    private readonly Action<string> _executeScript;
    /// <summary>
    /// Keyed by exact name; registering the same name again replaces the earlier handler.
    /// </summary>
    private readonly Dictionary<string, Action<JToken?>> _commandHandlers = new Dictionary<string, Action<JToken?>>();
    private readonly Dictionary<string, Action<string, JToken?>> _queryHandlers = new Dictionary<string, Action<string, JToken?>>();
    /// <summary>
    /// Set when app.ready arrives and never cleared; volatile so IsReady reads on other threads see
    /// the write.
    /// </summary>
    private volatile bool _isReady = false;

    private readonly Timer _heartbeatTimer;
    private readonly List<Action> _heartbeatHandlers = new();
    /// <summary>
    /// Guards both the handler list and _disposed, so the timer callback and Dispose agree on
    /// whether heartbeats may still run.
    /// </summary>
    private readonly object _heartbeatLock = new();

    private bool _disposed;

    public event EventHandler? OnAppReady;
    public event EventHandler<LogEventArgs>? OnLogEvent;
    public event EventHandler<TransportErrorEventArgs>? OnError;
    public event EventHandler<string>? OnSubscribe;
    public event EventHandler<string>? OnUnsubscribe;

    /// <summary>
    /// Json.NET's usual behaviour: date-like strings in incoming payloads become DateTime tokens
    /// unless the two-argument constructor overrides it.
    /// </summary>
    private readonly DateParseHandling _incomingDates = DateParseHandling.DateTime;

    /// <summary>Incoming messages are parsed with <paramref name="incomingDates"/> for date strings.</summary>
    public TransportHost(Action<string> executeScript, DateParseHandling incomingDates)
        : this(executeScript)
    {
        // Runs after the chained constructor, so the timer is already started when the date
        // handling is set.
        _incomingDates = incomingDates;
    }

    /// <summary>
    /// The timer starts here with a 5000 ms due time and period, so handlers registered later join
    /// on the next tick.
    /// </summary>
    public TransportHost(Action<string> executeScript)
    {
        _executeScript = executeScript;

        // Start heartbeat timer (fires every 5 seconds)
        _heartbeatTimer = new Timer(HeartbeatCallback, null, 5000, 5000);
    }

    /// <summary>
    /// Heartbeat callback that dispatches to all registered observers.
    /// </summary>
    private void HeartbeatCallback(object? state)
    {
        Action[] handlers;
        lock (_heartbeatLock)
        {
            // After Dispose sets the flag, a tick that is already queued runs nothing.
            if (_disposed) return;
            // Handlers run on a copy outside the lock, so a handler can register or unregister
            // without deadlocking or disturbing the loop.
            handlers = _heartbeatHandlers.ToArray();
        }

        foreach (var handler in handlers)
        {
            // One throwing handler only logs a warning; the rest still run.
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                Log.Warn($"Heartbeat handler error: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Registers an observer delegate called every 5 seconds on the timer thread.
    /// Returns disposer that unregisters.
    /// </summary>
    internal Action RegisterHeartbeat(Action handler)
    {
        lock (_heartbeatLock)
        {
            _heartbeatHandlers.Add(handler);
        }

        // The disposer removes one matching delegate, and a second call finds nothing to remove.
        return () =>
        {
            lock (_heartbeatLock)
            {
                _heartbeatHandlers.Remove(handler);
            }
        };
    }

    public void OnCommand(string commandName, Action<JToken?> handler)
    {
        _commandHandlers[commandName] = handler;
    }

    public void OnQuery(string queryName, Action<string, JToken?> handler)
    {
        _queryHandlers[queryName] = handler;
    }

    /// <summary>
    /// Returns a copy of the keys, so later registrations don't show up in the result.
    /// </summary>
    internal IReadOnlyCollection<string> GetRegisteredCommandNamesForTesting() => _commandHandlers.Keys.ToArray();

    internal IReadOnlyCollection<string> GetRegisteredQueryNamesForTesting() => _queryHandlers.Keys.ToArray();

    public void HandleMessage(string json)
    {
        try
        {
            // Date strings are converted according to _incomingDates during loading, before any
            // handler sees the tokens.
            using var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = _incomingDates };
            var message = JObject.Load(reader);
            var type = message["type"]?.ToString();

            // Example: {"type":"batch","messages":[{"type":"command","name":"x"},5]} dispatches
            // one command and skips the 5. Nested batches aren't unwrapped because
            // HandleSingleMessage has no batch case.
            if (type == "batch")
            {
                if (message["messages"] is JArray messages)
                {
                    Log.Debug($"TransportHost: Processing batch of {messages.Count} messages");
                    foreach (var msgToken in messages)
                    {
                        if (msgToken is JObject msg)
                        {
                            HandleSingleMessage(msg);
                        }
                    }
                }
                // Returning keeps the envelope itself from being dispatched and warned about as an
                // unknown type.
                return;
            }

            HandleSingleMessage(message);
        }
        catch (Exception ex)
        {
            // Parse errors and exceptions from handlers are only logged here; inside a batch, a
            // throwing handler stops the remaining messages.
            Log.Error($"Error handling transport message: {ex.Message}", ex);
        }
    }

    private void HandleSingleMessage(JObject message)
    {
        // Missing fields come through as null and reach the type's handler, which decides what to
        // do with them.
        var type = message["type"]?.ToString();
        var name = message["name"]?.ToString();
        Log.Debug($"TransportHost received message: type={type}, name={name}");

        switch (type)
        {
            case "command":
                HandleCommand(name, message["payload"]);
                break;
            case "query":
                HandleQuery(name, message["queryId"]?.ToString(), message["payload"]);
                break;
            case "subscribe":
                HandleSubscribe(name);
                break;
            case "unsubscribe":
                HandleUnsubscribe(name);
                break;
            default:
                Log.Warn($"Unknown message type: {type}");
                break;
        }
    }

    private void HandleCommand(string? commandName, JToken? payload)
    {
        // Nameless commands are dropped silently, without the warning unknown names get.
        if (string.IsNullOrEmpty(commandName)) return;

        Log.Debug("Handling command: " + commandName);

        switch (commandName)
        {
            // The internal names are matched before the registered table, so an OnCommand
            // registration under one of them is never called.
            case "app.ready":
                _isReady = true;
                OnAppReady?.Invoke(this, EventArgs.Empty);
                break;
            case "app.log":
                {
                    // Missing fields default to an empty message and level "info".
                    var messageTxt = payload?["message"]?.ToString() ?? "";
                    var level = payload?["level"]?.ToString() ?? "info";
                    OnLogEvent?.Invoke(this, new LogEventArgs(messageTxt, level));
                    break;
                }
            case "app.error":
                {
                    // The whole payload becomes text, so an object payload arrives as its JSON
                    // text; no payload at all gives "Unknown error".
                    var messageTxt = payload?.ToString() ?? "Unknown error";
                    Log.Error("JavaScript error: " + messageTxt);
                    OnError?.Invoke(this, new TransportErrorEventArgs(messageTxt, "javascript"));
                    break;
                }
            default:
                if (_commandHandlers.TryGetValue(commandName, out var handler))
                {
                    handler(payload);
                }
                else
                {
                    Log.Warn("Unhandled command: " + commandName);
                }
                break;
        }
    }

    private void HandleQuery(string? queryName, string? queryId, JToken? payload)
    {
        // Without an id no reply can be addressed, so the query is dropped rather than rejected.
        if (string.IsNullOrEmpty(queryId))
        {
            Log.Warn("Query without queryId: " + queryName);
            return;
        }

        if (!string.IsNullOrEmpty(queryName) && _queryHandlers.TryGetValue(queryName, out var handler))
        {
            // Nothing here replies for a handled query; any answer has to come from the handler
            // via ResolveQuery or RejectQuery.
            handler(queryId, payload);
        }
        else
        {
            Log.Warn("Unhandled query: " + queryName);
            // Missing or unknown names are rejected, so the JavaScript side still gets an answer
            // for this id.
            RejectQuery(queryId, "Query '" + queryName + "' not implemented");
        }
    }

    private void HandleSubscribe(string? stateName)
    {
        if (string.IsNullOrEmpty(stateName)) return;

        Log.Debug("Subscription requested: " + stateName);
        // Subscriptions are only relayed to listeners; no state is tracked here.
        OnSubscribe?.Invoke(this, stateName);
    }

    private void HandleUnsubscribe(string? stateName)
    {
        if (string.IsNullOrEmpty(stateName)) return;

        Log.Debug("Unsubscription requested: " + stateName);
        OnUnsubscribe?.Invoke(this, stateName);
    }

    public void PushState(string stateName, object value)
    {
        var json = SerializeToJson(value);
        // The value is double-encoded: new { A = 1 } serializes to {"a":1}, and Stringify wraps
        // that text as the string literal "{\"a\":1}". The ?. call does nothing if
        // window.transport is absent.
        var script = $"window.transport?.pushState({BundleUtils.Stringify(stateName)}, {BundleUtils.Stringify(json)});";
        _executeScript(script);
    }

    public void PushEvent(string eventName, object? payload = null)
    {
        // A null payload serializes to null, which is sent as the string literal "null".
        var json = SerializeToJson(payload);
        var script = $"window.transport?.pushEvent({BundleUtils.Stringify(eventName)}, {BundleUtils.Stringify(json)});";
        _executeScript(script);
    }

    public void ResolveQuery(string queryId, object result)
    {
        var json = SerializeToJson(result);
        var script = $"window.transport?.resolveQuery({BundleUtils.Stringify(queryId)}, {BundleUtils.Stringify(json)});";
        _executeScript(script);
    }

    private static string SerializeToJson(object? value) => BundleUtils.SerializeCamelCase(value);

    public void RejectQuery(string queryId, string error)
    {
        // The error text goes in as a single string literal and is not serialized first.
        var script = $"window.transport?.rejectQuery({BundleUtils.Stringify(queryId)}, {BundleUtils.Stringify(error)});";
        _executeScript(script);
    }

    public void SetReady()
    {
        // Only signals the JavaScript side; _isReady is unaffected.
        var script = "window.transport?.setReady();";
        _executeScript(script);
    }

    public void PushError(string message, string source = "csharp")
    {
        Log.Error($"Pushing error to JavaScript: {message} (source: {source})");
        // Raising OnError before pushing lets host listeners see errors from C# as well as those
        // from JavaScript.
        OnError?.Invoke(this, new TransportErrorEventArgs(message, source));
        PushEvent("app.error", new { message, source });
    }

    public bool IsReady => _isReady;

    public void Dispose()
    {
        GC.SuppressFinalize(this);

        // Once the flag is set under the shared lock, later ticks skip their handlers, and a
        // second Dispose returns early.
        lock (_heartbeatLock)
        {
            if (_disposed) return;
            _disposed = true;
        }

        // Disposing the timer stops further ticks without waiting for a callback already in
        // progress.
        _heartbeatTimer.Dispose();
        Log.Debug("TransportHost disposed");
    }
}

/// <summary>
/// Carries the text and level of an app.log command to OnLogEvent listeners.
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
/// Carries an error's text and its source, "javascript" or the one given to PushError.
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
