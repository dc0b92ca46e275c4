/*
 * Registers the comparer: it depends on AsposeCellsModule, initialises native comparison libraries
 * in a builder callback through the resolved loader, and registers XlsxComparer per lifetime.
 */
using Autofac;
using Lornetec.Aspose.Cells;
using Lornetec.BipartiteMatching;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.NativeLibraries;

namespace Lornetec.Xlsx.Redline;

public sealed class XlsxRedlineModule : BaseIocModule
{
    public override IReadOnlyCollection<BaseIocModule> Dependencies { get; } =
        [
            new AsposeCellsModule()
        ];

    public override void Register(IocContainer container)
    {
        container.RegisterBuilderCallback(scope =>
        {
            CompareNativeLibraries.Initialize(scope.Resolve<INativeLibraryLoader>());
        });

        container.RegisterPerLifetime<XlsxComparer>();
    }
}
