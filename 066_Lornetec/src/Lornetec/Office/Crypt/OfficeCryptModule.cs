/*
 * Registers a builder callback that resolves INativeLibraryLoader from the lifetime scope and
 * initializes it with a null argument.
 */
using Autofac;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.NativeLibraries;

namespace Lornetec.Office.Crypt;

public sealed class OfficeCryptModule : BaseIocModule
{
	public override void Register(IocContainer container)
	{
		container.RegisterBuilderCallback(delegate (ILifetimeScope scope) {
			scope.Resolve<INativeLibraryLoader>().Initialize(null);
		});
	}
}
