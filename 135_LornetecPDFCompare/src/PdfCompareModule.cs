/*
 * Container module that wires up the PDF comparison services. It lists the modules it depends on
 * and registers the comparer pipeline, header and footer detection, styles diff helpers and
 * highlighted output generation. Shared, stateless helpers are registered as singletons, while the
 * pipeline classes are registered per lifetime scope.
 */
using System.Collections.Generic;
using Autofac;
using Lornetec.BipartiteMatching;
using Lornetec.Config;
using Lornetec.Ioc;
using Lornetec.PDF.Common;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.PDFiumTextExtraction.Classification;
using Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.TablesApi;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard.NativeLibraries;

namespace Lornetec.PDF.Compare
{
    public class PdfCompareModule : BaseIocModule
    {
        /// <summary>
        /// Other modules whose registrations the services below rely on.
        /// </summary>
        public override IReadOnlyCollection<BaseIocModule> Dependencies { get; } = new BaseIocModule[]
        {
            new ConfigLoaderModule(),
            new TrackingModule(),
            new TablesApiModule(),
            new PdfCommonModule(),
            new PdfiumTextExtractionModule(),
            new QpdfModule(),
        };

        public override void Register(IocContainer container)
        {
            // Registers a builder callback that resolves INativeLibraryLoader from the scope and
            // passes it to CompareNativeLibraries.Initialize.
            container.RegisterBuilderCallback(scope => CompareNativeLibraries.Initialize(scope.Resolve<INativeLibraryLoader>()));

            container.RegisterSingleton<HeaderFooterDetector>();
            container.RegisterSingleton<EmptyHeaderFooterDetection>();
            // IHeaderFooterDetection resolves to the config-checking implementation, one per
            // lifetime scope, while the two concrete detectors are shared singletons.
            container.RegisterPerLifetime<IHeaderFooterDetection, HeaderFooterDetectionWithConfigCheck>();

            container.RegisterSingleton<StylesDiff.StylesDiffToChangeOutputConverter>();
            container.RegisterSingleton<StylesDiff.StylesInfoBuilder>();
            container.RegisterSingleton<ElementsToRectanglesConverter>();

            container.RegisterPerLifetime<ChangeListGenerator>();
            
            container.RegisterPerLifetime<Highlights.DelInsMarkResolver>();
            
            container.RegisterPerLifetime<ChangeBuilder>();
            container.RegisterSingleton<Highlights.HighlightedPdfGenerator>();

            // The aligner, change set builder and comparer get one instance per lifetime scope,
            // not a single shared instance.
            container.RegisterPerLifetime<TextElementsAligner>();
            container.RegisterPerLifetime<ChangeSetBuilder>();
            container.RegisterPerLifetime<PdfComparer>();
            container.RegisterSingleton<SingleDocumentExporter>();
        }
    }
}
