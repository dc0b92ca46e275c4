/*
 * Registers the comparison engine with the IoC container. The comparer, the reporting facade and a
 * current-time clock are registered per lifetime scope, and a builder callback initializes native
 * libraries with a loader resolved from the scope.
 */
using Autofac;
using Lornetec.BipartiteMatching;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Docx.Compare
{
    public class DocxCompareModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
            container.RegisterBuilderCallback(scope =>
                CompareNativeLibraries.Initialize(scope.Resolve<Lornetec.Utilities.NetStandard.NativeLibraries.INativeLibraryLoader>()));
            container.RegisterPerLifetime<DocxComparer>();
            container.RegisterPerLifetime<DocxReporting>();
            // DocxComparer's constructor takes an ITimeService, and this mapping supplies the
            // current-time implementation for it.
            container.RegisterPerLifetime<ITimeService, CurrentTimeService>();
        }
    }
}
