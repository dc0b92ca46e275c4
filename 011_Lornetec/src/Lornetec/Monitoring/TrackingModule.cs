/*
 * Registers the monitoring types with the IoC container: three per lifetime and TrackConfig as a
 * singleton, which Track resolves on first use.
 */
using Lornetec.Ioc;
using Lornetec.Monitoring.Metadata;

namespace Lornetec.Monitoring
{
    public class TrackingModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
           container.RegisterPerLifetime<TrackContext>();
           container.RegisterPerLifetime<ITrackMetadataResolver, TrackMetadataResolver>();
           container.RegisterPerLifetime<TrackMessageUtils>();
           container.RegisterSingleton<TrackConfig>();
        }
    }
}
