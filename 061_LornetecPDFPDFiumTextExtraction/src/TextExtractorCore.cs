/*
 * Turns a PDFium document into a TextExtractionExtendedResult that holds pages of reconstructed
 * paragraphs, plus extra data chosen by TextExtractionConfig flags. Extract runs a fixed pipeline.
 * It first reads page sizes and bounds and the text characters. It then either builds paragraphs
 * from text already stored in the comparison context, or runs the full path: line fragments,
 * obstacles, watermark and header/footer classification, image objects and per-page whitespace
 * reconstruction. Every stage passes per-page arrays indexed by page index to the next. The
 * constructor subscribes the result's handlers to collaborator events, and disposal removes the
 * same subscriptions.
 */
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Logging;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Classification;
using Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.WhitespaceReconstruction;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using NullGuard;
using System;
using System.Collections.Generic;
using System.Linq;
using Page = Lornetec.PDF.PDFiumTextExtraction.Page;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    /// <summary>
    /// Owns a single extendedResult per instance, so every Extract call writes into and returns
    /// that same object; the event subscriptions made in the constructor last until this instance
    /// is disposed.
    /// </summary>
    public class TextExtractorCore : LockableDisposableBase
    {
        [AllowNull] private readonly IHeaderFooterDetection HeaderFooterDetection;
        [AllowNull] private readonly IWatermarkDetection WatermarkDetection;
        [AllowNull] private readonly WhitespaceReconstructor WhitespaceReconstructor;

        /// <summary>
        /// Both lists are filled by ExtractPageSizesAndBounds and read by index in later stages, so
        /// they stay null until Extract has run that step.
        /// </summary>
        [AllowNull] private List<Size> pageSizes;
        [AllowNull] private List<Rectangle> boundingBoxes;

        private readonly PDFiumDocument document;
        [AllowNull] private readonly ComparisonStepsTracker comparisonStepsTracker;
        private readonly ReadingOrderApplier readingOrderApplier;
        private readonly TextExtractionConfig textExtractionConfig;
        private readonly TextExtractionEventsPubSub textExtractionEventsPubSub;
        private readonly ReadingOrderProcessor readingOrderProcessor;
        private readonly ReadingOrderHelperWrapper readingOrderHelperWrapper;
        private readonly ComparisonContext comparisonContext;
        private readonly RawTextParagraphsResolver rawTextParagraphsResolver;
        private readonly Monitoring.TrackContext trackContext;
        private readonly ReadingOrderReporter readingOrderReporter;
        private readonly ReadingOrderPageInformationBuilder readingOrderPageInformationBuilder;
        /// <summary>
        /// A null side marks extraction outside a comparison: NonComparisonMode is then false and
        /// no per-side character count is recorded. Left or Right picks which stored text and which
        /// metric name are used.
        /// </summary>
        private readonly Side? side;
        private readonly TextExtractionExtendedResult extendedResult;

        public TextExtractorCore(
            IHeaderFooterDetection headerFooterDetection,
            IWatermarkDetection watermarkDetection,
            [AllowNull] WhitespaceReconstructor whitespaceReconstructor,
            PDFiumDocument document,
            [AllowNull] ComparisonStepsTracker comparisonStepsTracker,
            ReadingOrderApplier readingOrderApplier,
            TextExtractionConfig textExtractionConfig,
            TextExtractionEventsPubSub textExtractionEventsPubSub,
            ReadingOrderProcessor readingOrderProcessor,
            ReadingOrderReporter readingOrderReporter,
            ReadingOrderPageInformationBuilder readingOrderPageInformationBuilder,
            ReadingOrderHelperWrapper readingOrderHelperWrapper,
            [AllowNull] ComparisonContext comparisonContext,
            [AllowNull] RawTextParagraphsResolver rawTextParagraphsResolver,
            [AllowNull] Monitoring.TrackContext trackContext,
            Side? side = null)
        {
            this.document = document;
            this.comparisonStepsTracker = comparisonStepsTracker;
            this.readingOrderApplier = readingOrderApplier;
            this.textExtractionConfig = textExtractionConfig;
            this.textExtractionEventsPubSub = textExtractionEventsPubSub;
            this.readingOrderProcessor = readingOrderProcessor;
            this.readingOrderReporter = readingOrderReporter;
            this.readingOrderPageInformationBuilder = readingOrderPageInformationBuilder;
            this.readingOrderHelperWrapper = readingOrderHelperWrapper;
            this.comparisonContext = comparisonContext;
            this.rawTextParagraphsResolver = rawTextParagraphsResolver;
            this.trackContext = trackContext;
            this.side = side;

            HeaderFooterDetection = headerFooterDetection;
            WatermarkDetection = watermarkDetection;
            WhitespaceReconstructor = whitespaceReconstructor;

            // Created before HookUpEvents because the handlers being subscribed are this object's
            // methods; events raised later during Extract therefore land in this result.
            extendedResult = new TextExtractionExtendedResult();
            HookUpEvents();
        }

        /// <summary>
        /// Re-read from document.Pages on every access; it bounds the whitespace reconstruction
        /// loop and sizes the per-page lists.
        /// </summary>
        private int PageCount => document.Pages.Count;

        public TextExtractionExtendedResult Extract()
        {
            // Must come first: pageSizes is read by page construction and header/footer detection,
            // and boundingBoxes by the reading order preparation of each page.
            ExtractPageSizesAndBounds();

            var characters = ExtractTextCharacters();
            comparisonStepsTracker.Track(nameof(ExtractTextCharacters));

            //Re-use reading order if we are in non-comparison context
            if (NonComparisonMode)
            {
                // Shortcut when the comparison context already holds text for this side:
                // paragraphs are resolved from the characters and that text, skipping fragments,
                // obstacles and classification entirely.
                ExtractReadyReadingOrder(characters);

                comparisonStepsTracker.Track(nameof(ExtractReadyReadingOrder));

                return extendedResult;
            }

            // Every page lands in exactly one of the two arrays and gets an empty array in the
            // other. Skewed pages therefore reach obstacle and classification stages with no
            // fragments, and their output is replaced later by SetLineFragmentsSkewed.
            var (lineFragments, lineFragmentsSkewed) = ExtractLineFragments(characters);
            comparisonStepsTracker.Track($"{nameof(ExtractLineFragments)}");

            var pageObstacles = ExtractObstacles(lineFragments);
            comparisonStepsTracker.Track($"{nameof(ExtractObstacles)}");

            var documentClassification = ExtractClassification(lineFragments, pageObstacles);
            comparisonStepsTracker.Track($"{nameof(ExtractClassification)}");

            // Materialised so PerformWhitespaceReconstructionOnPage can index image collections by
            // page.
            var imageObjects = ExtractImageObjects().ToArray();

            // ToArray drains the lazy iterator, so every page is reconstructed before
            // SetLineFragmentsSkewed swaps entries in the array.
            var pages = PerformWhitespaceReconstruction(pageObstacles, documentClassification, imageObjects).ToArray();
            SetLineFragmentsSkewed(pages, lineFragmentsSkewed);

            extendedResult.WithCore(new TextExtractionResult(new Document(pages), documentClassification));

            comparisonStepsTracker.Track("ExtractReadingOrder");

            return extendedResult;
        }

        private void ExtractReadyReadingOrder(PDFiumDocument.TextCharacter[][] characters)
        {
            // Side.Left reads LeftText; any other value reads RightText. This path runs only when
            // NonComparisonMode is true, which already requires a non-null side.
            var textToResolve = side switch
            {
                Side.Left => comparisonContext.TxtComparisonContext.LeftText,
                _ => comparisonContext.TxtComparisonContext.RightText
            };

            var textParagraphs = rawTextParagraphsResolver.Resolve(characters, textToResolve);

            // The position of each resolved entry becomes the page index and selects its size from
            // pageSizes, so the resolver's output is expected to line up with the document's
            // pages; floating paragraphs stay empty.
            var pages = textParagraphs.ToArray().Select((paragraphs, index) => new Page(index, pageSizes[index], paragraphs, PageFloatingParagraphs())).ToArray();

            // DocumentClassification.Empty is used because no classification stage runs on this
            // path.
            extendedResult.WithCore(new TextExtractionResult(new Document(pages), DocumentClassification.Empty));

            comparisonStepsTracker.Track("Using ready reading order.");
        }

        private void ExtractPageSizesAndBounds()
        {
            // Capacities are only sizing hints; entries are appended in page enumeration order.
            pageSizes = new List<Size>(capacity: PageCount);
            boundingBoxes = new List<Rectangle>(capacity: PageCount);

            foreach (var page in document.Pages)
            {
                // Each page is disposed once its size and bounds have been read.
                using (page)
                {
                    pageSizes.Add(page.PageSize);

                    // Only the bounds computation is wrapped with the page index and side; reading
                    // PageSize is not.
                    PageProcessingHelper.Wrap(page.PageIndex, side, () => boundingBoxes.Add(page.PageBounds()));
                }
            }

            if (textExtractionConfig.IncludeBoundsAndSizes)
            {
                extendedResult.WithBounds(boundingBoxes.ToArray()!);
                extendedResult.WithSizes(pageSizes.ToArray());
            }
        }

        private HorizontalAndVerticalObstacles[] ExtractObstacles(IEnumerable<Fragment[]> fragments)
        {
            // For each page, the smallest rectangle enclosing all its fragment rectangles, or null
            // when the page has no fragments, which also holds for skewed pages whose array was
            // emptied.
            var allRectangles = fragments.Select(fragmentsPerPage => !fragmentsPerPage.Any() ? null : Rectangle.BoundingRectangle(fragmentsPerPage.Select(frag => frag.Rectangle))).ToArray();

            var horizontalObstacles = new List<HorizontalAndVerticalObstacles>();
            var invisibleObstacles = new List<HorizontalAndVerticalObstacles>();
            // Per page: detect shape obstacles within the text bounds, merge them, then filter
            // them against the page's images. allRectangles is indexed by PageIndex, so fragments
            // must be ordered by page.
            var pageObstacles = document.Pages.UsingEach(page => PageProcessingHelper.Wrap(page.PageIndex, side, () =>
                {
                    var (hvObstacles, images) = ObstacleDetection.IdentifyShapeObstaclesOnPage(page, allRectangles[page.PageIndex]);
                    var obstacles = ObstacleDetection.MergeObstacles(hvObstacles, page);
                    obstacles = ObstacleDetection.FilterInvisibleObstacles(obstacles, images);
                    // The raw detected obstacles and the merged, filtered ones are collected as a
                    // pair for diagnostics; the filtered set is what later stages use.
                    if (textExtractionConfig.IncludeObstacles)
                    {
                        horizontalObstacles.Add(hvObstacles);
                        invisibleObstacles.Add(obstacles);
                    }
                    return obstacles;
                })).ToArray();
            if (textExtractionConfig.IncludeObstacles)
            {
                extendedResult.WithObstacles(horizontalObstacles, invisibleObstacles);
            }
            return pageObstacles;
        }

        private IEnumerable<PDFiumDocument.Content.ImageObjectCollection> ExtractImageObjects()
        {
            // Lazy: the page image collections are gathered only when the caller enumerates, which
            // Extract forces with ToArray.
            return document.Pages.UsingEach(page => page.Content.ImageObjects);
        }

        private DocumentClassification ExtractClassification(Fragment[][] bodyLineFragments, HorizontalAndVerticalObstacles[] pageObstacles)
        {
            var pageFragments = new List<IReadOnlyList<Fragment>>(capacity: PageCount);
            // Splits each page's fragments into body fragments and floating fragments; only the
            // body part continues to header/footer detection.
            var watermarkClassification = WatermarkDetection.ClassifyPageFragments(bodyLineFragments).ToArray();

            if (textExtractionConfig.IncludeWatermarkClassification)
            {
                extendedResult.WithWatermarkClassifications(watermarkClassification);
            }

            //strip fragments based on watermark classification
            var filteredPageFragments = watermarkClassification.Select(pageFragmentClassification =>
            {
                pageFragments.Add(pageFragmentClassification.FloatingFragments);
                return pageFragmentClassification.BodyFragments;
            }).ToArray();

            var body = new List<IReadOnlyList<Fragment>>(capacity: PageCount);
            var header = new List<IReadOnlyList<Fragment>>(capacity: PageCount);
            var footer = new List<IReadOnlyList<Fragment>>(capacity: PageCount);
            var headerRegions = new List<Rectangle>(capacity: PageCount);
            var footerRegions = new List<Rectangle>(capacity: PageCount);

            // Each per-page result is appended in order, so list positions equal page indexes as
            // long as detection yields one result per page in sequence.
            foreach (var headerFooterClassificationPerPage in HeaderFooterDetection.DetectHeadersAndFooters(filteredPageFragments, pageObstacles, pageSizes!))
            {
                body.Add(headerFooterClassificationPerPage.Body);
                header.Add(headerFooterClassificationPerPage.Header);
                footer.Add(headerFooterClassificationPerPage.Footer);
                headerRegions.Add(headerFooterClassificationPerPage.HeaderRegion);
                footerRegions.Add(headerFooterClassificationPerPage.FooterRegion);
            }

            if (textExtractionConfig.DebugHeadersAndFooters)
            {
                // Debug states come from a separate call on HeaderFooterDetector with the same
                // inputs, independent of the injected HeaderFooterDetection instance.
                var pageStates = HeaderFooterDetector.ExposeImplementationDetails(filteredPageFragments, pageObstacles, pageSizes!);
                extendedResult.WithHeaderFooterPageStates(pageStates);
            }

            // The floating fragments separated by watermark classification are kept as the last
            // argument alongside the header/footer split.
            var documentClassification = new DocumentClassification(body, header, footer, headerRegions, footerRegions, pageFragments);

            if (textExtractionConfig.IncludeClassification)
            {
                extendedResult.WithClassification(documentClassification);
            }

            return documentClassification;
        }

        private (Fragment[][] BodyLineFragments, Fragment[][] BodyLineFragmentsSkewed) ExtractLineFragments(ICollection<IEnumerable<PDFiumDocument.TextCharacter>> charactersPerPage)
        {
            // Both arrays have one slot per page of characters and are filled by page index in the
            // loop below.
            var bodyLineFragment = new Fragment[charactersPerPage.Count][];
            var bodyLineFragmentSkewed = new Fragment[charactersPerPage.Count][];

            // Pairs each page's characters with the matching entry of document.PageSizes;
            // SelectWithIndex supplies the page index used for the slots.
            foreach (var ((pageCharacters, pageSize), pageIndex) in EnumerableExtensions.Zip(charactersPerPage, document.PageSizes).SelectWithIndex())
            {
                // Grouping reports whether the page is skewed, and this decides which of the two
                // arrays receives the fragments.
                var (pageFragments, isSkewed) = Fragmentation.GroupAdjacentCharactersIntoLineFragmentsConsideringRotation(pageCharacters!, pageSize);

                if (isSkewed)
                {
                    bodyLineFragment[pageIndex] = Array.Empty<Fragment>();
                    bodyLineFragmentSkewed[pageIndex] = pageFragments;
                }
                else
                {
                    bodyLineFragment[pageIndex] = pageFragments;
                    bodyLineFragmentSkewed[pageIndex] = Array.Empty<Fragment>();
                }
            }

            // Only the non-skewed array is exposed; skewed pages show up here as empty arrays.
            if (textExtractionConfig.IncludeLineFragments)
            {
                extendedResult.WithLineFragments(bodyLineFragment);
            }

            return (bodyLineFragment, bodyLineFragmentSkewed);
        }

        private PDFiumDocument.TextCharacter[][] ExtractTextCharacters()
        {
            // For each page, annotations are reported before characters are read with page
            // rotation taken into account; the work is wrapped with the page index and side.
            var characters = document.Pages.UsingEach(page => PageProcessingHelper.Wrap(page.PageIndex, side, () =>
                                                     {
                                                         ReportAnnotations(page);
                                                         return page.GetTextCharactersForPageAccountingForPageRotation();
                                                     }))
                .ToArray();

            if (textExtractionConfig.IncludeTextCharacters)
            {
                extendedResult.WithTextCharacters(characters);
            }

            // Records the total character count across all pages under a side-specific metric
            // name, e.g. pages with 100, 0 and 50 characters on the left side give CharsCountLeft
            // = 150.
            if (side != null)
            {
                var charsCount = characters.Sum(chs => chs.Length);
                var metricName = side == Side.Left ? "CharsCountLeft" : "CharsCountRight";
                trackContext.UpdateMetrics((metricName, charsCount));
            }

            // This parameterless update is made whether or not a side is set.
            trackContext.UpdateMetrics();


            return characters;
        }
        private void ReportAnnotations(PDFiumDocument.Page page)
        {
            // Reported once for each page that has at least one annotation, so a document with
            // several annotated pages raises the event several times.
            if (page.AnnotationCount > 0)
                comparisonContext.ReportEvent("ContainsAnnotations");
        }

        private IEnumerable<Page> PerformWhitespaceReconstruction(
            IReadOnlyList<HorizontalAndVerticalObstacles> pageObstacles,
            DocumentClassification documentClassification,
            IReadOnlyList<PDFiumDocument.Content.ImageObjectCollection> imageObjects)
        {
            // Iterator method: no page is processed until the caller enumerates, and each page's
            // work is wrapped with its index and side.
            for (var index = 0; index < PageCount; index++)
            {
                yield return PageProcessingHelper.Wrap(index, side, () =>
                    PerformWhitespaceReconstructionOnPage(pageObstacles, documentClassification, imageObjects, index))!;
            }
        }

        private Page PerformWhitespaceReconstructionOnPage(
            IReadOnlyList<HorizontalAndVerticalObstacles> pageObstacles,
            DocumentClassification documentClassification,
            IReadOnlyList<PDFiumDocument.Content.ImageObjectCollection> imageObjects,
            int pageIndex)
        {
            // Combines page bounds, obstacles, images and the classified body fragments into
            // ordered block fragments. Reading order events subscribed in HookUpEvents can fire
            // during this call.
            var rawBlockFragments = readingOrderApplier.PrepareOrderedBlockFragments(
                boundingBoxes![pageIndex], pageObstacles[pageIndex], imageObjects[pageIndex], documentClassification.Body[pageIndex],
                pageIndex, document.Metadata, side);

            var pageSize = pageSizes![pageIndex];

            var inputPageData = new WhitespaceReconstructorInputPageData(document.PdfFilePath, pageSize, rawBlockFragments, pageIndex, pageObstacles[pageIndex]);

            // Whitespace reconstruction events such as LineBucketsPrepared fire during Run, so the
            // subscriptions must already be in place.
            var paragraphs = WhitespaceReconstructor.Run(inputPageData);
            return new Page(pageIndex, pageSize, paragraphs, PageFloatingParagraphs());
        }

        /// <summary>
        /// True only when a side is set and the comparison context already holds text for that
        /// side; this selects the shortcut path in Extract.
        /// </summary>
        private bool NonComparisonMode
        {
            get
            {
                if (side == null) return false;

                return side == Side.Left ? comparisonContext.TxtComparisonContext.IsSetLeft : comparisonContext.TxtComparisonContext.IsSetRight;
            }
        }

        private void SetLineFragmentsSkewed(IList<Page> pages, IEnumerable<ICollection<Fragment>> bodyLineFragmentsSkewed)
        {
            // Indexing starts at 0, so index matches the page index used in pages.
            foreach (var (fragments, index) in bodyLineFragmentsSkewed.SelectWithIndex(0))
            {
                if (fragments.Any())
                {
                    // A skewed page entered reconstruction with no body fragments, so it must have
                    // produced no paragraphs before being replaced.
                    Assert.That(!pages[index].BodyText.Paragraphs.Any(), $"!{nameof(pages)}[{nameof(index)}].BodyText.Paragraphs.Any()");
                    pages[index] = PageLineFragmentsSkewed(fragments, index);
                }
            }
        }

        private Page PageLineFragmentsSkewed(ICollection<Fragment> fragments, int pageIndex)
        {
            // Builds three parallel per-fragment sequences: characters, topmost character Top and
            // lowest character Bottom. For example, a fragment with character tops 10 and 12
            // yields a top of 10.
            var chars = fragments!.Select(frag => frag.TextCharacters);
            var tops = fragments!.Select(lf => lf.TextCharacters.Min(tc => tc.Rectangle.Top));
            var bottoms = fragments!.Select(lf => lf.TextCharacters.Max(tc => tc.Rectangle.Bottom));

            // The whole skewed page becomes one paragraph, built from the fragments in the order
            // grouping produced them.
            var paragraph = OrderedTextCharsToParagraphBuilder.Run(chars, tops, bottoms, 0);

            var paragraphs = new[] { paragraph };

            return new Page(pageIndex, pageSizes![pageIndex], paragraphs, PageFloatingParagraphs());
        }

        /// <summary>
        /// Returns a new instance with empty header, footer and watermark lists, so every Page
        /// built in this class carries no floating paragraphs.
        /// </summary>
        private static Page.FloatingParagraphs PageFloatingParagraphs() => new(headerParagraphs: Array.Empty<Paragraph>(),
            footerParagraphs: Array.Empty<Paragraph>(), watermarkParagraphs: Array.Empty<Paragraph>());


        /// <summary>
        /// Each enabled Include flag adds exactly one handler from extendedResult to a collaborator
        /// event; PerformDispose removes them by checking the same flags.
        /// </summary>
        private void HookUpEvents()
        {
            if (textExtractionConfig.IncludeRawBlockFragments)
                readingOrderApplier.BlockFragmentsPrepared += extendedResult.OnBlockFragmentsPrepared;

            if (textExtractionConfig.IncludeGutters)
                readingOrderPageInformationBuilder.GuttersPrepared += extendedResult.OnGuttersPrepared;

            if (textExtractionConfig.IncludeWords)
                textExtractionEventsPubSub.WordsPrepared += extendedResult.OnWordsPrepared;

            if (textExtractionConfig.IncludeReadingOrderInputs)
                readingOrderApplier.ReadingOrderInputPrepared += extendedResult.OnReadingOrderInputPrepared;

            if (textExtractionConfig.IncludeReadingOrderPenalties)
                readingOrderHelperWrapper.ReadingOrderPenaltiesPrepared += extendedResult.OnReadingOrderPenaltiesPrepared;

            if (textExtractionConfig.IncludeReadingOrder)
                readingOrderProcessor.ReadingOrderPrepared += extendedResult.OnReadingOrderPrepared;

            if (textExtractionConfig.IncludeReadingOrderReport)
                readingOrderReporter.ReadingOrderReportPrepared += extendedResult.OnReadingOrderReportPrepared;

            //Inner pieces of reconstruction
            if (textExtractionConfig.IncludeLineBuckets)
                WhitespaceReconstructor.LineBucketsPrepared += extendedResult.OnLineBucketsPrepared;

            if (textExtractionConfig.IncludeParagraphBuckets)
                WhitespaceReconstructor.ParagraphBucketsPrepared += extendedResult.OnParagraphBucketsPrepared;

            if (textExtractionConfig.IncludeParagraphs)
                WhitespaceReconstructor.ParagraphsPrepared += extendedResult.OnParagraphsPrepared;

            if (textExtractionConfig.IncludeFinalChars)
                WhitespaceReconstructor.FinalCharsPrepared += extendedResult.OnFinalCharsPrepared;

            if (textExtractionConfig.IncludeWordsX)
                WhitespaceReconstructor.WordsXPrepared += extendedResult.OnWordsXPrepared;
        }

        /// <summary>
        /// Mirrors HookUpEvents flag for flag so that no collaborator keeps a handler pointing at
        /// extendedResult after disposal; this relies on the config flags reading the same as when
        /// the handlers were added.
        /// </summary>
        protected override void PerformDispose(bool disposing)
        {
            if (textExtractionConfig.IncludeRawBlockFragments)
                readingOrderApplier.BlockFragmentsPrepared -= extendedResult.OnBlockFragmentsPrepared;

            if (textExtractionConfig.IncludeGutters)
                readingOrderPageInformationBuilder.GuttersPrepared -= extendedResult.OnGuttersPrepared;

            if (textExtractionConfig.IncludeWords)
                textExtractionEventsPubSub.WordsPrepared -= extendedResult.OnWordsPrepared;

            if (textExtractionConfig.IncludeReadingOrderInputs)
                readingOrderApplier.ReadingOrderInputPrepared -= extendedResult.OnReadingOrderInputPrepared;

            if (textExtractionConfig.IncludeReadingOrderPenalties)
                readingOrderHelperWrapper.ReadingOrderPenaltiesPrepared -= extendedResult.OnReadingOrderPenaltiesPrepared;

            if (textExtractionConfig.IncludeReadingOrder)
                readingOrderProcessor.ReadingOrderPrepared -= extendedResult.OnReadingOrderPrepared;

            if (textExtractionConfig.IncludeReadingOrderReport)
                readingOrderReporter.ReadingOrderReportPrepared -= extendedResult.OnReadingOrderReportPrepared;

            //Inner pieces of reconstruction
            if (textExtractionConfig.IncludeLineBuckets)
                WhitespaceReconstructor.LineBucketsPrepared -= extendedResult.OnLineBucketsPrepared;

            if (textExtractionConfig.IncludeParagraphBuckets)
                WhitespaceReconstructor.ParagraphBucketsPrepared -= extendedResult.OnParagraphBucketsPrepared;

            if (textExtractionConfig.IncludeParagraphs)
                WhitespaceReconstructor.ParagraphsPrepared -= extendedResult.OnParagraphsPrepared;

            if (textExtractionConfig.IncludeFinalChars)
                WhitespaceReconstructor.FinalCharsPrepared -= extendedResult.OnFinalCharsPrepared;

            if (textExtractionConfig.IncludeWordsX)
                WhitespaceReconstructor.WordsXPrepared -= extendedResult.OnWordsXPrepared;
        }
    }
}
