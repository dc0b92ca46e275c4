/*
 * Registers the text extraction services in the IoC container, including the reading order, table,
 * whitespace reconstruction and event components. It also declares the layout analysis module as a
 * dependency. All but two registrations use RegisterSingleton; ComparisonStepsTracker and
 * TextExtractor use RegisterPerLifetime.
 */
using System.Collections.Generic;
using Lornetec.PDF.Common.Logging;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;
using Lornetec.PDF.PDFiumTextExtraction.TablesInfo;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.WhitespaceReconstruction;
using Lornetec.Ioc;

using static Lornetec.Ioc.IocContainerExtensions;

namespace Lornetec.PDF.PDFiumTextExtraction {
  public class PdfiumTextExtractionModule : BaseIocModule {
    /// <summary>
    /// Lists the modules this one depends on; only the layout analysis module is listed.
    /// </summary>
    public override IReadOnlyCollection<BaseIocModule> Dependencies { get; } = new[] {
      new PdfiumLayoutAnalysisModule()
    };

    public override void Register(IocContainer container) {
      container.RegisterSingleton<RegionsBoundingBoxesProvider>();
      container.RegisterSingleton<ReadingOrderReporter>();
      container.RegisterSingleton<ReadingOrderProcessor>();
      // Registered with the ReadingOrderParameters.Defaults instance rather than by type alone.
      container.RegisterSingleton<ReadingOrderParameters>(ReadingOrderParameters.Defaults);
      container.RegisterSingleton<ReadingOrderHelperWrapper>();
      container.RegisterSingleton<TablesResolver>();
      container.RegisterSingleton<ReadingOrderPageInformationBuilder>();
      container.RegisterSingleton<BarrierWeightsBuilder>();
      container.RegisterSingleton<BarriersBuilder>();
      container.RegisterSingleton<ReadingOrderDistanceMetricBuilder>();
      container.RegisterSingleton<ReadingOrderApplier>();
      container.RegisterSingleton<BlockFragmentsToLineBucketsConverter>();
      container.RegisterSingleton<TextExtractionEventsPubSub>();
      container.RegisterSingleton<LineFragmentToCharsExtractorBuilder>();
      container.RegisterSingleton<LineBucketsRewriter>();
      container.RegisterSingleton<WhitespaceReconstructor>();
      // Maps the ICoreStepsTrackerFactory interface to EmptyStepsTrackerFactory, so a request for
      // the interface gets that implementation.
      container.RegisterSingleton<ICoreStepsTrackerFactory, EmptyStepsTrackerFactory>();
      container.RegisterPerLifetime<ComparisonStepsTracker>();
      container.RegisterSingleton<RawTextParagraphsResolver>();
      container.RegisterPerLifetime<TextExtractor>();
      container.RegisterSingleton<TextExtractionConfig>();
    }
  }
}
