using System;
using Newtonsoft.Json.Linq;

namespace Lornetec.WebFrame.Abstractions
{
    /// <summary>
    /// Queries carry an id from OnQuery to exactly one ResolveQuery or RejectQuery; commands get no
    /// reply.
    /// </summary>
    public interface IWebFrameTransport
    {
        /// <summary>Register a handler for commands from the embedded product web.</summary>
        void OnCommand(string commandName, Action<JToken> handler);

        /// <summary>Register a handler for queries (request + typed response).</summary>
        void OnQuery(string queryName, Action<string, JToken> handler);

        /// <summary>Resolve a pending query with a result.</summary>
        void ResolveQuery(string queryId, object result);

        /// <summary>Reject a pending query with an error.</summary>
        void RejectQuery(string queryId, string error);
    }
}
