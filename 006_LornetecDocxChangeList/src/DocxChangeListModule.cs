/*
 * Registers the change-list services with the IoC container. The PDFium text extraction, docx
 * redline and qpdf modules are listed as dependencies. The layout extractor, comparison data
 * builder and temp file factory are each registered per lifetime.
 */
using System.Collections.Generic;
using Lornetec.Ioc;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.Qpdf;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList;

public sealed class DocxChangeListModule : BaseIocModule
{
    public override IReadOnlyCollection<BaseIocModule> Dependencies { get; } = new BaseIocModule[]
    {
        new PdfiumTextExtractionModule(),
        new Lornetec.Docx.Redline.DocxRedlineModule(),
        new QpdfModule()
    };

    public override void Register(IocContainer container)
    {
        container.RegisterPerLifetime<Layout.LayoutExtractor>();
        container.RegisterPerLifetime<DocxComparisonDataBuilder>();
        // A factory delegate is used, so each lifetime gets the ITempFileFactory returned by
        // ForSession(null).
        container.RegisterPerLifetime<ITempFileFactory>(() => TempFileFactory.ForSession(null));
    }
}
