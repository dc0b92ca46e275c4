/*
 * Produces a page's text blocks in reading order. Line fragments become block fragments, and a
 * page description is built from them together with the page bounds, obstacles, images and
 * metadata. The reading-order processor then returns the order as indices into the block list. Two
 * events expose intermediate data, and each is raised only when its config flag is on and a
 * handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using static Lornetec.PDF.PDFium.PDFiumDocument;
using static Lornetec.PDF.PDFium.PDFiumDocument.Content;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.Utilities.NetStandard;
using PDFFragment = Lornetec.PDF.PDFiumTextExtraction.Fragments.Fragment;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;

public class ReadingOrderApplier
{
    private readonly ReadingOrderProcessor _readingOrderProcessor;
    private readonly TextExtractionConfig _textExtractionConfig;
    private readonly ReadingOrderPageInformationBuilder _readingOrderPageInformationBuilder;
    public event EventHandler<RawBlockFragmentsPreparedEventArgs>? BlockFragmentsPrepared;
    public event EventHandler<ReadingOrderInputPreparedEventArgs>? ReadingOrderInputPrepared;

    public ReadingOrderApplier(
        ReadingOrderProcessor readingOrderProcessor,
        TextExtractionConfig textExtractionConfig,
        ReadingOrderPageInformationBuilder readingOrderPageInformationBuilder)
    {
        _readingOrderProcessor = readingOrderProcessor;
        _textExtractionConfig = textExtractionConfig;
        _readingOrderPageInformationBuilder = readingOrderPageInformationBuilder;
    }

    public BlockFragment[] PrepareOrderedBlockFragments(
        Rectangle pageBounds,
        HorizontalAndVerticalObstacles obstacles,
        ImageObjectCollection imageObjects,
        IEnumerable<PDFFragment> lineFragments,
        int pageIndex,
        PDFMetadata pdfMetadata,
        Side? side)
    {
        var blockFragments = GetBlockFragments(pageIndex, obstacles, lineFragments, pageBounds);

        var pageInformation = _readingOrderPageInformationBuilder.Build(blockFragments, pageBounds, obstacles, imageObjects, pdfMetadata, pageIndex, side);
        if (_textExtractionConfig.IncludeReadingOrderInputs)
        {
            ReadingOrderInputPrepared?.Invoke(this, new ReadingOrderInputPreparedEventArgs(pageInformation));
        }
        var orderIndices = _readingOrderProcessor.IdentifyReadingOrder<BlockFragment>(pageInformation, blockFragments, ReadingOrderBound.FromBlockFragment);

        // The indices refer to positions in blockFragments, so [2, 0, 1] returns the third block,
        // then the first, then the second.
        var blockFragmentsSorted = orderIndices.Select(index => blockFragments[index]).ToArray();
        return blockFragmentsSorted;
    }

    private IReadOnlyList<BlockFragment> GetBlockFragments(int pageIndex, HorizontalAndVerticalObstacles obstacles, IEnumerable<PDFFragment> lineFragments, Rectangle pageBounds)
    {
        // In line-fragment mode each line becomes its own one-line block and the method returns
        // early, so clustering, compression and the raw block event are all skipped.
        if (_textExtractionConfig.ReadingOrderNodeType == ReadingOrderBound.NodeType.LineFragments)
        {
            return lineFragments.Select(lf => new BlockFragment(new List<PDFFragment> { lf })).ToList();
        }

        var blockFragments = BlockFragmentation.ClusterAdjacentLineFragmentsIntoBlockFragments(lineFragments, obstacles.HorizontalObstacles, pageBounds);

        if (_textExtractionConfig.CompressBlockFragments)
        {
            // When compression is enabled, the maximum block count must be set, because Value on a
            // null nullable throws InvalidOperationException.
            var compressionCount = _textExtractionConfig.BlockCompressionMaxBlocksCount!.Value;
            blockFragments = BlockFragmentation.CompressBlockFragmentsToMaximumLimit(
                blockFragments,
                compressionCount,
                obstacles.HorizontalObstacles,
                pageBounds);
        }

        // The event reports the blocks after any compression, not the original line fragments.
        if (_textExtractionConfig.IncludeRawBlockFragments)
        {
            BlockFragmentsPrepared?.Invoke(this, new RawBlockFragmentsPreparedEventArgs(pageIndex, blockFragments));
        }

        return blockFragments;
    }
}
