/*
 * Queues publishes in memory and replays them, in the order they were added, through the channel's
 * own BasicPublish when Publish is called, so each one gets that channel's routing, confirm and
 * transaction handling.
 */
using System.Collections.Generic;
using RabbitMQ.Client;

namespace Lornetec.TestUtilities.FakeRabbitMq
{
    /// <summary>
    /// Collects publishes and makes them, in order, on <see cref="Publish"/>.
    /// </summary>
    public class FakeBasicPublishBatch : IBasicPublishBatch
    {
        private readonly IModel model;
        private readonly List<(string exchange, string routingKey, bool mandatory, IBasicProperties properties, byte[] body)> publishes =
            new List<(string, string, bool, IBasicProperties, byte[])>();

        public FakeBasicPublishBatch(IModel model)
        {
            this.model = model;
        }

        public void Add(string exchange, string routingKey, bool mandatory, IBasicProperties properties, byte[] body)
        {
            publishes.Add((exchange, routingKey, mandatory, properties, body));
        }

        public void Publish()
        {
            // The list is not cleared, so calling Publish again sends every queued publish once
            // more.
            foreach (var p in publishes)
                model.BasicPublish(p.exchange, p.routingKey, p.mandatory, p.properties, p.body);
        }
    }
}
