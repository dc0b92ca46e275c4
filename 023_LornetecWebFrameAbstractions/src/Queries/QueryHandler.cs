/*
 * Adapts typed query handlers to the transport's query channel. Register installs a callback that,
 * for each incoming query, builds a QueryContext, converts the JSON payload to TRequest, runs
 * HandleAsync on the thread pool, and answers by query id with ResolveQuery or RejectQuery. The
 * context is disposed on every path, which unregisters its heartbeat. The single-type variant
 * routes both request-taking overloads to parameterless or context-only forms.
 */
using System;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json.Linq;
using Lornetec.WebFrame.Abstractions.Transport;

namespace Lornetec.WebFrame.Abstractions.Queries
{
    public abstract class QueryHandler<TRequest, TResponse>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(QueryHandler<TRequest, TResponse>));

        public string QueryName { get; }

        protected QueryHandler(string queryName)
        {
            QueryName = queryName;
        }

        /// <summary>
        /// Override to handle the incoming query. Return the response directly.
        /// </summary>
        public virtual Task<TResponse> HandleAsync(TRequest request, QueryContext context)
        {
            // Forwards to the context-free overload, so a subclass can override either form;
            // overriding neither throws, and the query is rejected with that message.
            return HandleAsync(request);
        }

        public virtual Task<TResponse> HandleAsync(TRequest request)
        {
            throw new NotImplementedException("Override HandleAsync in " + GetType().Name);
        }

        /// <summary>
        /// Registers this query handler with a platform transport.
        /// </summary>
        public void Register(TransportHost transport)
        {
            transport.OnQuery(QueryName, (queryId, payload) =>
            {
                // Built before the task starts, so its keepalive heartbeat is registered while the
                // handler runs.
                var context = new QueryContext(queryId, QueryName, transport);
                
                // The transport callback returns at once; every exception is caught inside and
                // becomes a rejection, so nothing escapes the discarded task.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        Log.Debug($"Handling query '{QueryName}' (id: {queryId})");

                        // A null payload gives default(TRequest), for example null for a class or
                        // 0 for int.
                        var request = payload != null ? payload.ToObject<TRequest>() : default;
                        var response = await HandleAsync(request, context).ConfigureAwait(false);

                        Log.Debug($"Query '{QueryName}' completed successfully (id: {queryId})");
                        transport.ResolveQuery(queryId, response);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Query '{QueryName}' failed (id: {queryId}): {ex.Message}", ex);
                        // Only the message reaches the frontend; the full exception goes to the
                        // log.
                        transport.RejectQuery(queryId, ex.Message);
                    }
                    finally
                    {
                        context.Dispose();
                    }
                });
            });
        }
    }

    /// <summary>
    /// Convenience base for query handlers that take no request parameters.
    /// </summary>
    public abstract class QueryHandler<TResponse> : QueryHandler<object, TResponse>
    {
        protected QueryHandler(string queryName) : base(queryName) { }

        /// <summary>
        /// Sealed, and the request argument is ignored, so subclasses only see the no-request
        /// overloads.
        /// </summary>
        public sealed override Task<TResponse> HandleAsync(object request, QueryContext context)
        {
            return HandleAsync(context);
        }

        public sealed override Task<TResponse> HandleAsync(object request)
        {
            return HandleAsync();
        }

        public virtual Task<TResponse> HandleAsync(QueryContext context)
        {
            return HandleAsync();
        }

        public virtual Task<TResponse> HandleAsync()
        {
            throw new NotImplementedException("Override HandleAsync in " + GetType().Name);
        }
    }
}
