/*
 * Registers the RabbitMQ connection factory and ConnectionBuilder as singletons, so each
 * resolution from the container returns the same instance.
 */
using Lornetec.AMQP.Connections;
using Lornetec.Ioc;

namespace Lornetec.AMQP
{
    public class AmqpModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<IRabbitConnectionFactory, RabbitConnectionFactory>();
            container.RegisterSingleton<ConnectionBuilder>();
        }
    }
}
