using Autofac;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.NativeLibraries;
using System.Collections.Generic;
namespace Lornetec.BipartiteMatching
{
    public sealed class BipartiteMatchingModule : BaseIocModule
    {
        readonly IReadOnlyCollection<BaseIocModule> dependencies = [];
        public override IReadOnlyCollection<BaseIocModule> Dependencies => dependencies;
        public override void Register(IocContainer container)
        {
            // Deferred to container build so the native libraries load before anything resolves
            // the matching component.
            container.RegisterBuilderCallback(scope =>
            {
                // Initializing the loader for the diff and matching assemblies pulls their native
                // libraries into the process.
                CompareNativeLibraries.Initialize(scope.Resolve<INativeLibraryLoader>());
            });
        }
    }
}
