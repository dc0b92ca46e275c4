/*
 * Opens a RabbitMQ channel for the given URI. A malformed string makes new Uri throw before any
 * connection is attempted.
 */
using System;
using RabbitMQ.Client;

namespace Lornetec.TestUtilities
{
    public static class SimpleRabbitClient
    {
        public static IModel GetChannel(string url)
        {
            var connectionFactory = new ConnectionFactory {Uri = new Uri(url)};
            var connection = connectionFactory.CreateConnection();
            var channel = connection.CreateModel();

            return channel;
        }
    }
}
