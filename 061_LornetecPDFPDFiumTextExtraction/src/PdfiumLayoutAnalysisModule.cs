using System.Collections.Generic;
using Lornetec.Ioc;
using Lornetec.PDF.Common;
using Lornetec.PDF.PDFiumTextExtraction.Classification;
using Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter;

using static Lornetec.Ioc.IocContainerExtensions;

namespace Lornetec.PDF.PDFiumTextExtraction {
  /// <summary>
  /// Registers the page layout analysis services the text extractor takes from the container: the
  /// header/footer detection, which picks the real or the empty detector per comparison.
  /// </summary>
  public class PdfiumLayoutAnalysisModule : BaseIocModule {
    /// <summary>
    /// The config-checking detector reads the comparison context, registered by the common module.
    /// </summary>
    public override IReadOnlyCollection<BaseIocModule> Dependencies { get; } = new BaseIocModule[] {
      new PdfCommonModule()
    };

    public override void Register(IocContainer container) {
      container.RegisterSingleton<HeaderFooterDetector>();
      container.RegisterSingleton<EmptyHeaderFooterDetection>();
      container.RegisterPerLifetime<IHeaderFooterDetection, HeaderFooterDetectionWithConfigCheck>();
    }
  }
}
