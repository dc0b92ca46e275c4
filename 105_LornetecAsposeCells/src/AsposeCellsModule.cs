/*
 * Registers the license activator and the spreadsheet converter as singletons, and declares the
 * third-party license module as a dependency so its registrations come first.
 */
using Lornetec.Ioc;
using Lornetec.ThirdParty.License;

namespace Lornetec.Aspose.Cells;

public class AsposeCellsModule : BaseIocModule
{
    private readonly IReadOnlyCollection<BaseIocModule> _dependencies = [new ThirdPartyLicenseModule()];

    public override IReadOnlyCollection<BaseIocModule> Dependencies => _dependencies;

    public override void Register(IocContainer container)
    {
        container.RegisterSingleton<CellsActivator>();
        container.RegisterSingleton<AsposeXlsxConverter>();
    }
}
