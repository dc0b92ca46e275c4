/*
 * Runs text extraction on a PDFium document by building a new TextExtractorCore for each call from
 * collaborators injected once into the extractor. Both Extract overloads take the same path: they
 * create the core, run its Extract, record the result through SetLastResult, and return it.
 * Between calls the only state that changes is the pair of last-result fields, and they are
 * written only when the config's SaveLastResult flag is set. Watermark detection is chosen per
 * core from the config's ClassifyWatermarks flag.
 */
using Lornetec.Monitoring;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Logging;
using Lornetec.PDF.PDFiumTextExtraction.Classification;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.WhitespaceReconstruction;
using Lornetec.Utilities.NetStandard;

using JetBrains.Annotations;

using Path = Lornetec.PDF.Common.Drawing.Path;

namespace Lornetec.PDF.PDFiumTextExtraction
{
  [PublicAPI]
  public class TextExtractor 
  {
    private readonly WhitespaceReconstructor m_whitespaceReconstructor;
    private readonly ComparisonStepsTracker m_comparisonStepsTracker;
    private readonly IHeaderFooterDetection m_headerFooterDetection;
    private readonly ReadingOrderApplier m_readingOrderApplier;
    private readonly TextExtractionConfig m_textExtractionConfig;
    private readonly TextExtractionEventsPubSub m_textExtractionEventsPubSub;
    private readonly ReadingOrderProcessor m_readingOrderProcessor;
    private readonly ReadingOrderReporter m_readingOrderReporter;
    private readonly ReadingOrderHelperWrapper m_readingOrderHelperWrapper;
    private readonly ReadingOrderPageInformationBuilder m_readingOrderPageInformationBuilder;
    private readonly ComparisonContext m_comparisonContext;
    private readonly RawTextParagraphsResolver m_rawTextParagraphsResolver;
    private readonly TrackContext m_trackContext;

    /// <summary>
    /// Hold the latest result per side. They stay null until an extraction runs with SaveLastResult
    /// enabled, and each later such run overwrites them.
    /// </summary>
    private TextExtractionExtendedResult m_lastResultLeft;
    private TextExtractionExtendedResult m_lastResultRight;

    public TextExtractionExtendedResult LastResultLeft
    {
      get => m_lastResultLeft;
      private set => m_lastResultLeft = value;
    }

    public TextExtractionExtendedResult LastResultRight
    {
      get => m_lastResultRight;
      private set => m_lastResultRight = value;
    }

    public TextExtractor(
      ComparisonStepsTracker comparisonTracker,
      IHeaderFooterDetection headerFooterDetection,
      WhitespaceReconstructor whitespaceReconstructor,
      ReadingOrderApplier readingOrderApplier,
      TextExtractionConfig textExtractionConfig,
      TextExtractionEventsPubSub textExtractionEventsPubSub,
      ReadingOrderProcessor readingOrderProcessor,
      ReadingOrderReporter readingOrderReporter,
      ReadingOrderHelperWrapper readingOrderHelperWrapper,
      ReadingOrderPageInformationBuilder readingOrderPageInformationBuilder,
      ComparisonContext comparisonContext,
      RawTextParagraphsResolver rawTextParagraphsResolver,
      TrackContext trackContext)
    {
      m_comparisonStepsTracker = comparisonTracker;
      m_headerFooterDetection = headerFooterDetection;
      m_whitespaceReconstructor = whitespaceReconstructor;
      m_readingOrderApplier = readingOrderApplier;
      m_textExtractionConfig = textExtractionConfig;
      m_textExtractionEventsPubSub = textExtractionEventsPubSub;
      m_readingOrderProcessor = readingOrderProcessor;
      m_readingOrderReporter = readingOrderReporter;
      m_readingOrderHelperWrapper = readingOrderHelperWrapper;
      m_readingOrderPageInformationBuilder = readingOrderPageInformationBuilder;
      m_comparisonContext = comparisonContext;
      m_rawTextParagraphsResolver = rawTextParagraphsResolver;
      m_trackContext = trackContext;
    }    

    public TextExtractionExtendedResult Extract(PDFium.PDFiumDocument document, Side side) 
    {
      // The using declaration disposes the core when the method returns, after Extract and
      // SetLastResult have run.
      using var runner = CreateTextExtractorCore(document, side);

      var result = runner.Extract();
      SetLastResult(result, side);

      return result;
    }

    /// <summary>
    /// With no side given, the core gets a null side, and a saved result becomes both the left and
    /// the right last result.
    /// </summary>
    public TextExtractionExtendedResult Extract(PDFium.PDFiumDocument document)
    {
      using var runner = CreateTextExtractorCore(document);

      var result = runner.Extract();
      SetLastResult(result);

      return result;
    }

    private void SetLastResult(TextExtractionExtendedResult result, Side? side = null)
    {
      if (!m_textExtractionConfig.SaveLastResult)
      {
        return;
      }

      // Null means a side-less extraction, so both properties are set to the same result object.
      if (side == null)
      {
        LastResultLeft = LastResultRight = result;
        return;
      }

      // A Side value other than Left or Right matches no case and leaves both properties
      // unchanged.
      switch (side)
      {
        case Side.Left:
          LastResultLeft = result;
          break;
        case Side.Right:
          LastResultRight = result;
          break;
      }
    }

    /// <summary>
    /// A new WatermarkDetection is created on each call when ClassifyWatermarks is on, and
    /// EmptyWatermarkDetection otherwise. The core's parameter order differs from this class's
    /// constructor: the page-information builder comes before the helper wrapper.
    /// </summary>
    private TextExtractorCore CreateTextExtractorCore(PDFium.PDFiumDocument document, Side? side = null)
    {
      return new TextExtractorCore(
        m_headerFooterDetection,
        m_textExtractionConfig.ClassifyWatermarks
          ? new WatermarkDetection()
          : new EmptyWatermarkDetection(),
        m_whitespaceReconstructor,
        document,
        m_comparisonStepsTracker,
        m_readingOrderApplier,
        m_textExtractionConfig,
        m_textExtractionEventsPubSub,
        m_readingOrderProcessor,
        m_readingOrderReporter,
        m_readingOrderPageInformationBuilder,
        m_readingOrderHelperWrapper,
        m_comparisonContext,
        m_rawTextParagraphsResolver,
        m_trackContext,
        side);
    }
  }
}
