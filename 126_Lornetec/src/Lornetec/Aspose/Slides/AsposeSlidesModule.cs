/*
 * Registers the Slides activator and the PPTX converter as container singletons, so the converter
 * shares one activator and its once-only license registration.
 */
using Lornetec.Docx.Common;
using Lornetec.Ioc;
using System.Collections.Generic;

namespace Lornetec.Aspose.Slides
{
    public class AsposeSlidesModule : BaseIocModule
    {
        public override IReadOnlyCollection<BaseIocModule> Dependencies { get; }

        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<SlidesActivator>();
            container.RegisterSingleton<AsposePptxConverter>();
        }
    }
}
