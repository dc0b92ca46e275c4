/*
 * Registers the slides activator and the PPTX converter as singletons, and lists the third-party
 * licence module as this module's only dependency.
 */
using System.Collections.Generic;
using Lornetec.Ioc;
using Lornetec.ThirdParty.License;

// ReSharper disable once CheckNamespace

namespace Lornetec.Aspose.Slides;

public class AsposeSlidesModule : BaseIocModule
{
    private readonly IReadOnlyCollection<BaseIocModule> _dependencies = [new ThirdPartyLicenseModule()];

    public override IReadOnlyCollection<BaseIocModule> Dependencies => _dependencies;

    public override void Register(IocContainer container)
    {
        container.RegisterSingleton<SlidesActivator>();
        container.RegisterSingleton<AsposePptxConverter>();
    }
}
