namespace Lornetec.TestUtilities.FakeRabbitMq
{
    /// <summary>
    /// Hands out connections to one in-memory <see cref="FakeRabbitServer"/>, so channels made
    /// from any of them see the same exchanges and queues.
    /// </summary>
    public class FakeConnectionFactory
    {
        private readonly FakeRabbitServer server;

        public FakeConnectionFactory(FakeRabbitServer server)
        {
            this.server = server;
        }

        public FakeConnection CreateConnection()
        {
            return new FakeConnection(server);
        }
    }
}
