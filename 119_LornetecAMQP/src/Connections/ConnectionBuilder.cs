/*
 * Validates a URI and, if it passes, builds a Connection from it with the factory given to the
 * constructor; each call to FromUri opens a new connection.
 */
using System;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Connections
{
    public class ConnectionBuilder : IConnectionBuilder
    {
        private readonly IRabbitConnectionFactory _rabbitConnectionFactory;

        public ConnectionBuilder(IRabbitConnectionFactory rabbitConnectionFactory)
        {
            _rabbitConnectionFactory = rabbitConnectionFactory;
        }

        /// <summary>
        /// Relative URIs are rejected. The scheme is upper-cased before the comparison, so amqp and
        /// AMQPS both pass, while a scheme such as http throws ArgumentOutOfRangeException.
        /// </summary>
        public Connection FromUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                throw new ArgumentOutOfRangeException(nameof(uri), uri, "The URI must be absolute.");
            }

            if (!uri.Scheme.ToUpperInvariant().IsAnyOf("AMQP", "AMQPS"))
            {
                throw new ArgumentOutOfRangeException(nameof(uri), uri.Scheme, "The URI's scheme must be 'amqp' or 'amqps'.");
            }

            return new Connection(uri, _rabbitConnectionFactory);
        }
    }
}
