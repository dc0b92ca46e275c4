/*
 * Builds an IModel channel bound to the given FakeRabbitServer through a fake connection factory
 * and its connection, the same three steps the real client takes.
 */
using Lornetec.TestUtilities.FakeRabbitMq;
using RabbitMQ.Client;

namespace Lornetec.TestUtilities
{
    public static class FakeRabbitClient
    {
        public static IModel GetFakeChannel(FakeRabbitServer fakeRabbitServer)
        {
            var connectionFactory = new FakeConnectionFactory(fakeRabbitServer);
            var fakeConnection = connectionFactory.CreateConnection();
            var fakeChannel = fakeConnection.CreateModel();

            return fakeChannel;
        }
    }
}
