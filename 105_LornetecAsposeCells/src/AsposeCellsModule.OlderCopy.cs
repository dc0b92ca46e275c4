/*
 * Registers the activator and converter as container singletons and declares the
 * license-repository module as this module's dependency.
 */
using System.Collections.Generic;
using Lornetec.Ioc;
using Lornetec.ThirdParty.License;

namespace Lornetec.Aspose.Cells
{
    /// <summary>
    /// IoC registrations for the Cells API assembly.
    /// </summary>
    public class AsposeCellsModule : BaseIocModule
    {
        private readonly IReadOnlyCollection<BaseIocModule> _dependencies =
        [
            new LicenseRepositoryModule()
        ];


        public override IReadOnlyCollection<BaseIocModule> Dependencies => _dependencies;


        public override void Register(IocContainer container)
        {
            // As a singleton, the activator's lazy flag is shared, so the license is set once per
            // container.
            container.RegisterSingleton<CellsActivator>();
            container.RegisterSingleton<AsposeXlsxConverter>();
        }
    }
}
