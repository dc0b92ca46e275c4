using RabbitMQ.Client;

namespace Lornetec.TestUtilities.FakeRabbitMq
{
    /// <summary>
    /// A connection to an in-memory <see cref="FakeRabbitServer"/>; it only numbers and creates channels.
    /// </summary>
    public class FakeConnection
    {
        private readonly FakeRabbitServer server;
        private int lastChannelNumber;

        public FakeConnection(FakeRabbitServer server)
        {
            this.server = server;
        }

        public IModel CreateModel()
        {
            return new FakeModel(server, ++lastChannelNumber);
        }
    }
}
