/*
 * Registers SweeperListener in the IoC container as a single shared instance.
 */
using Lornetec.Ioc;

namespace Lornetec.HttpListener.Sweeper;

public class SweeperListenerModule : BaseIocModule
{
  public override void Register(IocContainer container)
  {
    container.RegisterSingleton<SweeperListener>();
  }
}
