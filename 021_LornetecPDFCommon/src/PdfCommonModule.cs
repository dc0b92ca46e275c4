/*
 * Registers the configuration, the resolver and the no-op labels logger as singletons.
 * ComparisonContext is registered per lifetime, so each lifetime gets its own comparison state.
 */
using Lornetec.Ioc;

namespace Lornetec.PDF.Common
{
    public class PdfCommonModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<ComparisonAlgoConfig>();
            container.RegisterSingleton<ComparisonAlgoParamsResolver>();
            container.RegisterSingleton<IComparisonLabelsLogger, EmptyComparisonLabelsLogger>();
            container.RegisterPerLifetime<ComparisonContext>();
        }
    }
}
