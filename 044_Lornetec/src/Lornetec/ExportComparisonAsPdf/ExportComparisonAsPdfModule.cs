/*
 * Registers this assembly's PDF export services in the container. The text converter is registered
 * per lifetime, while the cover generator, side-by-side generator and merge service are
 * singletons. The module also declares QpdfModule as a dependency.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Lornetec.Ioc;
using Lornetec.PDF.Qpdf;

namespace Lornetec.ExportComparisonAsPdf;

[UsedImplicitly]
public class ExportComparisonAsPdfModule : BaseIocModule
{
    private readonly IReadOnlyCollection<BaseIocModule> dependencies = [new QpdfModule()];

    public override IReadOnlyCollection<BaseIocModule> Dependencies => dependencies;

    public override void Register(IocContainer container)
    {
        container.RegisterPerLifetime<ITextToPdfConverter, DocxLayoutTextToPdfConverter>();
        container.RegisterSingleton<ICoverPageGenerator, DocxLayoutCoverPageGenerator>();
        container.RegisterSingleton<SideBySideExportGenerator>();
        container.RegisterSingleton<MergePdfService>();
    }
}
