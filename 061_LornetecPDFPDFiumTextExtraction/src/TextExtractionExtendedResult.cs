/*
 * Collects the intermediate products of a text extraction run so they can be inspected after it
 * finishes. Whole-document results are set through the With methods. The On methods have the
 * (sender, args) shape of event handlers and add data on each call. Each handler creates its list
 * on first use with ??=, so a property stays null if its handler is never called. Most handlers
 * append in call order, so their index is the arrival position; FinalChars, Words,
 * ReadingOrderReports and ReadingOrderPenalties are instead placed by the page index carried in
 * the args.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Classification;
using Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.WhitespaceReconstruction;
using PageState = Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter.PageState;

namespace Lornetec.PDF.PDFiumTextExtraction;

/// <summary>
/// All properties have private setters, so only the methods below change them; readers must expect
/// null for any stage not yet recorded.
/// </summary>
public class TextExtractionExtendedResult
{
    public TextExtractionResult Core { get; private set; }
    public DocumentClassification DocumentClassification { get; private set; }

    /// <summary>
    /// Text char detail from PDFium, include location.
    /// </summary>
    public PDFiumDocument.TextCharacter[][] TextCharacters { get; private set; }

    /// <summary>
    /// Fragments that having same formatting attributes from TextCharacters, based on type of element.
    /// </summary>
    public Fragment[][] LineFragments { get; private set; }

    /// <summary>
    /// Layout obstacles.
    /// </summary>
    public HorizontalAndVerticalObstacles[] RawObstacles { get; private set; }

    /// <summary>
    /// Layout obstacles and merged with adjacent rectangle.
    /// </summary>
    public HorizontalAndVerticalObstacles[] MergedObstacles { get; private set; }

    public List<BlockFragment[]> RawBlockFragments { get; private set; }

    /// <summary>
    /// Gutters are column spacings or spaces between columns.
    /// </summary>
    public List<Rectangle[]> Gutters { get; private set; }

    public List<List<Fragment>> Words { get; private set; }
    public Rectangle[] PageBounds { get; private set; }
    public Size[] PageSizes { get; private set; }
    public PageWatermarkClassification[] WatermarkClassifications { get; private set; }
    public List<ReadingOrderPageInformation> ReadingOrderInputs { get; private set; }

    public List<List<PenaltiesSummary>> ReadingOrderPenalties { get; private set; }
    public List<Tuple<AugmentedReadingOrder, IReadOnlyList<ReadingOrderBound>>> ReadingOrders { get; private set; }
    public List<string> ReadingOrderReports { get; private set; }

    public List<LineBucket[]> LineBuckets { get; private set; }
    public List<ParagraphBucket[]> ParagraphBuckets { get; private set; }
    public List<Paragraph[]> Paragraphs { get; private set; }
    public List<List<PDFiumDocument.TextCharacter[]>> FinalChars { get; private set; }

    public List<List<ParagraphBuckets.Word>> WordsX { get; private set; }

    public List<PageState> PageStates { get; private set; }

    public void WithCore(TextExtractionResult core)
    {
        Core = core;
    }

    public void WithTextCharacters(IEnumerable<IEnumerable<PDFiumDocument.TextCharacter>> tchs)
    {
        // Each page's sequence is materialized into its own array, so later reads see a fixed
        // snapshot and never re-run a deferred query.
        TextCharacters = tchs.Select(pageTchs => pageTchs.ToArray()).ToArray();
    }

    public void WithLineFragments(IEnumerable<Fragment[]> lineFrags)
    {
        // ToArray on each page's array makes a new array, so later changes to the caller's arrays
        // are not seen here.
        LineFragments = lineFrags.Select(pageFragments => pageFragments.ToArray()).ToArray();
    }

    public void WithClassification(DocumentClassification documentClassification)
    {
        DocumentClassification = documentClassification;
    }

    public void WithObstacles(IReadOnlyList<HorizontalAndVerticalObstacles> allRawObstacles,
        IReadOnlyList<HorizontalAndVerticalObstacles> allMergedObstacles)
    {
        // Both lists are copied into arrays in one call, so raw and merged obstacles are always
        // set together.
        RawObstacles = allRawObstacles.ToArray();
        MergedObstacles = allMergedObstacles.ToArray();
    }

    public void OnWordsXPrepared(object sender, WordsXPreparedEventArgs args)
    {
        // One list is appended per call; its index is the order of arrival, not a page index taken
        // from the args.
        WordsX ??= new List<List<ParagraphBuckets.Word>>();
        WordsX.Add(args.Words.ToList());
    }

    public void OnFinalCharsPrepared(object sender, FinalCharsPreparedEventArgs args)
    {
        FinalChars ??= new List<List<PDFiumDocument.TextCharacter[]>>();
        // Pads with empty page lists until PageIndex is valid: with an empty list and PageIndex 2,
        // three empty lists are added and the characters go into index 2.
        while (args.PageIndex >= FinalChars.Count)
        {
            FinalChars.Add(new List<PDFiumDocument.TextCharacter[]>());
        }
            
        // The nested character arrays of one event are flattened into a single array; further
        // events for the same page add more arrays to that page's list.
        FinalChars[args.PageIndex].Add(args.TextCharacters.SelectMany(x => x).ToArray());
    }

    public void OnParagraphsPrepared(object sender, ParagraphsPreparedEventArgs args)
    {
        Paragraphs ??= new List<Paragraph[]>();
        Paragraphs.Add(args.Paragraphs.ToArray());
    }

    public void OnParagraphBucketsPrepared(object sender, ParagraphBucketsPreparedEventArgs args)
    {
        ParagraphBuckets ??= new List<ParagraphBucket[]>();
        ParagraphBuckets.Add(args.ParagraphBuckets.ToArray());
    }

    public void OnLineBucketsPrepared(object sender, LineBucketsPreparedEventArgs args)
    {
        LineBuckets ??= new List<LineBucket[]>();
        LineBuckets.Add(args.LineBuckets.ToArray());
    }

    public void OnReadingOrderReportPrepared(object sender, ReadingOrderReporter.ReadingOrderReportEventArgs args)
    {
        ReadingOrderReports ??= new List<string>();
        // Missing pages are padded with null, so a page that never got a report reads as null.
        while (args.PageIndex >= ReadingOrderReports.Count)
        {
            ReadingOrderReports.Add(null);
        }

        // A later report for the same page replaces the earlier text.
        ReadingOrderReports[args.PageIndex] = args.Txt;
    }

    public void OnReadingOrderPrepared(object sender, ReadingOrderPreparedEventArgs args)
    {
        ReadingOrders ??= new List<Tuple<AugmentedReadingOrder, IReadOnlyList<ReadingOrderBound>>>();
        // Each resulting reading order is stored together with its bounds; entries follow event
        // order.
        ReadingOrders.Add(new Tuple<AugmentedReadingOrder, IReadOnlyList<ReadingOrderBound>>(args.ResultingReadingOrder,
            args.Bounds));
    }

    public void OnReadingOrderInputPrepared(object sender, ReadingOrderInputPreparedEventArgs args)
    {
        ReadingOrderInputs ??= new List<ReadingOrderPageInformation>();
        ReadingOrderInputs.Add(args.ReadingOrderInput);
    }

    public void OnReadingOrderPenaltiesPrepared(object sender, ReadingOrderPenaltiesPreparedEventArgs args)
    {
        ReadingOrderPenalties ??= new List<List<PenaltiesSummary>>();
        // Pads with empty lists while Count is below Pageindex, then appends: with Count 0 and
        // Pageindex 2, indexes 0 and 1 get empty lists and the penalties land at 2. If Count
        // already exceeds Pageindex, the penalties go to the end instead.
        while (ReadingOrderPenalties.Count < args.Pageindex)
        {
            ReadingOrderPenalties.Add(new List<PenaltiesSummary>());
        }

        ReadingOrderPenalties.Add(args.ReadingOrderPenalties.ToList());
    }

    public void OnWordsPrepared(object sender, WordsEventArgs args)
    {
        Words ??= new List<List<Fragment>>();
        while (args.PageIndex >= Words.Count)
        {
            Words.Add(new List<Fragment>());
        }

        // Word fragments from repeated events for one page accumulate in that page's list.
        Words[args.PageIndex].AddRange(args.WordFragments);
    }

    public void OnGuttersPrepared(object sender, GuttersPreparedEventArgs args)
    {
        Gutters ??= new List<Rectangle[]>();
        Gutters.Add(args.Gutters.ToArray());
    }

    public void OnBlockFragmentsPrepared(object sender, RawBlockFragmentsPreparedEventArgs args)
    {
        RawBlockFragments ??= new List<BlockFragment[]>();
        RawBlockFragments.Add(args.BlockFragments.ToArray());
    }

    public void WithBounds(Rectangle[] pageBounds)
    {
        // The array reference is kept as given rather than copied, so changes the caller makes to
        // it show up here.
        PageBounds = pageBounds;
    }

    public void WithSizes(Size[] pageSizes)
    {
        // Stored by reference like PageBounds, without a copy.
        PageSizes = pageSizes;
    }

    public void WithWatermarkClassifications(IEnumerable<PageWatermarkClassification> watermarkClassifications)
    {
        WatermarkClassifications = watermarkClassifications.ToArray();
    }

    public void WithHeaderFooterPageStates(IEnumerable<PageState> pageStates)
    {
        PageStates = pageStates.ToList();
    }
}
