using System;
using System.Threading.Tasks;
using log4net;
using Lornetec.WebFrame.Transport;
using Lornetec.WebFrame.Settings;
using Newtonsoft.Json.Linq;

namespace Lornetec.WebFrame.Queries
{
    /// <summary>
    /// Base class for all query handlers with strongly typed request/response
    /// </summary>
    public abstract class QueryHandler<TRequest, TResponse>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(QueryHandler<TRequest, TResponse>));
        private readonly string _queryName;

        public string QueryName => _queryName;

        protected QueryHandler(string queryName)
        {
            _queryName = queryName;
        }

        /// <summary>
        /// Handle the query with context. Override this for progress support.
        /// </summary>
        public virtual Task<TResponse> HandleAsync(TRequest request, QueryContext context)
        {
            // Default: call the simple version
            return HandleAsync(request);
        }

        /// <summary>
        /// Handle the query without context. Override this if you don't need progress.
        /// </summary>
        public virtual Task<TResponse> HandleAsync(TRequest request)
        {
            throw new NotImplementedException($"Override HandleAsync in {GetType().Name}");
        }

        /// <summary>
        /// Register this query handler with the transport
        /// </summary>
        public void Register(TransportHost transport)
        {
            // The transport callback returns at once; the handler runs on the thread pool and
            // answers later by query id.
            transport.OnQuery(QueryName, (queryId, payload) =>
            {
                // Create context for this query
                var context = new QueryContext(queryId, QueryName, transport);

                _ = Task.Run(async () =>
                {
                    try
                    {
                        Logger.Debug($"Handling query '{QueryName}' (id: {queryId})");
                        
                        // A null payload gives default(TRequest), which is null for reference
                        // types; handlers must accept that.
                        var request = payload == null ? default : payload.ToObject<TRequest>();
                        var response = await HandleAsync(request!, context).ConfigureAwait(false);
                        
                        Logger.Debug($"Query '{QueryName}' completed successfully (id: {queryId})");
                        transport.ResolveQuery(queryId, response);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Query '{QueryName}' failed (id: {queryId}): {ex.Message}", ex);
                        // Only the exception message reaches the web side; the full exception is
                        // logged here.
                        transport.RejectQuery(queryId, ex.Message);
                    }
                    finally
                    {
                        // Disposing stops the auto-keepalives after the query has been resolved or
                        // rejected.
                        context.Dispose();
                    }
                });
            });
        }
    }

    /// <summary>
    /// Base class for query handlers without request parameters
    /// </summary>
    public abstract class QueryHandler<TResponse> : QueryHandler<object, TResponse>
    {
        protected QueryHandler(string queryName) : base(queryName)
        {
        }

        public sealed override Task<TResponse> HandleAsync(object request, QueryContext context)
        {
            return HandleAsync(context);
        }

        public sealed override Task<TResponse> HandleAsync(object request)
        {
            return HandleAsync();
        }

        /// <summary>
        /// Handle the query with context. Override this for progress support.
        /// </summary>
        public virtual Task<TResponse> HandleAsync(QueryContext context)
        {
            return HandleAsync();
        }

        /// <summary>
        /// Handle the query without context. Override this if you don't need progress.
        /// </summary>
        public virtual Task<TResponse> HandleAsync()
        {
            throw new NotImplementedException($"Override HandleAsync in {GetType().Name}");
        }
    }
}
