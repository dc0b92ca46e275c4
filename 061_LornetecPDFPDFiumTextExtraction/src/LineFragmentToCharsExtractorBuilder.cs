/*
 * Captures the text extraction config and the events pub-sub once, so that a fresh
 * LineFragmentToCharsExtractor can be built for each line from just the current fragment, an
 * optional next fragment and the page data.
 */
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction;

// This is unnecessary work required to bind some of our injected parameters
public class LineFragmentToCharsExtractorBuilder
{
    private readonly TextExtractionConfig textExtractionConfig;
    private readonly TextExtractionEventsPubSub extractionEventsPubSub;

    public LineFragmentToCharsExtractorBuilder(TextExtractionConfig textExtractionConfig, TextExtractionEventsPubSub extractionEventsPubSub)
    {
        
        this.textExtractionConfig = textExtractionConfig;
        this.extractionEventsPubSub = extractionEventsPubSub;
    }

    /// <summary>
    /// Every call constructs a new extractor, and all of them share the same stored config and
    /// pub-sub instances.
    /// </summary>
    public LineFragmentToCharsExtractor Build(
        Fragment currentLineFragment,
        Fragment? nextLineFrag,
        WhitespaceReconstructorInputPageData pageData)
    {
        return new LineFragmentToCharsExtractor(
            textExtractionConfig: textExtractionConfig,
            textExtractionEventsPubSub: extractionEventsPubSub,
            currentLineFragment,
            nextLineFrag,
            pageData);
    }
}
