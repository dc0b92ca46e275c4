using Autofac;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.AllTabs;

/// <summary>
/// Registers the given temp-file factory on the container as <see cref="ITempFileFactory"/>.
/// </summary>
internal sealed class AllTabsExportIocModule(ITempFileFactory tempFiles) : BaseIocModule
{
    /// <summary>
    /// Registering this instance makes every ITempFileFactory resolved from the container the same
    /// object passed to the constructor.
    /// </summary>
    public override void Register(IocContainer container)
        => container.Builder.RegisterInstance(tempFiles).As<ITempFileFactory>();
}
