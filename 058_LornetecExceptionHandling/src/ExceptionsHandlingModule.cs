using Lornetec.Ioc;

namespace Lornetec.ExceptionHandling
{
    public class ExceptionsHandlingModule : BaseIocModule
    {
        /// <summary>
        /// All are singletons, so the duplicate-suppression state in ExceptionsProcessor is
        /// shared across the whole app.
        /// </summary>
        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<ILogFilesSender, LogFilesSender>();
            container.RegisterSingleton<ExceptionsProcessor>();
            container.RegisterSingleton<Func<SendExceptionSetting.SendExceptionBehaviour>>(() => () => SendExceptionSetting.Value);
            container.RegisterSingleton<ExceptionsSender>();
            container.RegisterSingleton<LogConfig>();
        }
    }
}
