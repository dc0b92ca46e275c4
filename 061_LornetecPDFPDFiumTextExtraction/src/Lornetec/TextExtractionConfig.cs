/*
 * Holds the switches that decide which intermediate and final results a text extraction run
 * includes, and provides a mutable builder that assembles them. The builder collects values
 * through settable properties and chainable With methods; each With method sets one or more of
 * those values and returns the same builder. Build then passes every value by position into the
 * config's long constructor. The config keeps them in readonly fields behind get-only properties,
 * so a built config never changes afterwards, except through the header-bounds list, whose
 * reference it shares with whoever supplied it.
 */
using System.Collections.Generic;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;

namespace Lornetec
{
    namespace PDF
    {
        namespace PDFiumTextExtraction
        {
            /// <summary>
            /// Read-only result of the builder: every flag is fixed at construction and exposed
            /// through a getter, and one getter is derived from the others.
            /// </summary>
            public class TextExtractionConfig
            {
                private readonly bool _mIncludeBoundsAndSizes;
                private readonly bool _mIncludeTextCharacters;
                private readonly bool _mIncludeLineFragments;
                private readonly bool _mIncludeWords;
                private readonly bool _mIncludeClassification;
                private readonly bool _mIncludeWatermarkClassification;
                private readonly bool _mClassifyWatermarks;
                private readonly bool _mIncludeObstacles;
                private readonly bool _mIncludeRawBlockFragments;
                private readonly bool _mIncludeGutters;
                /// <summary>
                /// Null means block compression is off; any non-null value, whatever its size,
                /// switches it on through CompressBlockFragments.
                /// </summary>
                private readonly int? _mBlockCompressionMaxBlocksCount;
                private readonly bool _mIncludeReadingOrderInputs;
                private readonly bool _mWriteReadingOrderReportToFiles;
                private readonly bool _mIncludeReadingOrderReport;
                private readonly bool _mIncludeReadingOrderPenalties;
                private readonly bool _mIncludeReadingOrder;
                private readonly bool _mIncludeLineBuckets;
                private readonly bool _mIncludeParagraphBuckets;
                private readonly bool _mIncludeParagraphs;
                private readonly bool _mIncludeFinalChars;
                private readonly bool _mIncludeWordsX;
                private readonly bool _mDebugHeadersAndFooters;
                private readonly bool _mSaveLastResult;
                /// <summary>
                /// Chooses which kind of node the reading-order stage works on; builder-made
                /// configs get BlockFragments unless line fragments are requested.
                /// </summary>
                private readonly ReadingOrderBound.NodeType _mReadingOrderNodeType;
                /// <summary>
                /// May be null, since both the constructor default and the builder's initial state
                /// leave it unset.
                /// </summary>
                private readonly List<List<Rectangle>> _mTextHeaderBoundingBoxesByPage;

                public bool IncludeTextCharacters { get { return _mIncludeTextCharacters; } }
                public bool IncludeLineFragments { get { return _mIncludeLineFragments; } }
                public bool IncludeWords { get { return _mIncludeWords; } }
                public bool IncludeClassification { get { return _mIncludeClassification; } }
                public bool IncludeWatermarkClassification { get { return _mIncludeWatermarkClassification; } }
                public bool ClassifyWatermarks { get { return _mClassifyWatermarks; } }
                public bool IncludeObstacles { get { return _mIncludeObstacles; } }
                public bool IncludeRawBlockFragments { get { return _mIncludeRawBlockFragments; } }
                public bool IncludeGutters { get { return _mIncludeGutters; } }
                public bool IncludeBoundsAndSizes { get { return _mIncludeBoundsAndSizes; } }
                public bool IncludeReadingOrderInputs { get { return _mIncludeReadingOrderInputs; } }
                public bool IncludeReadingOrderReport { get { return _mIncludeReadingOrderReport; } }
                public bool IncludeReadingOrderPenalties { get { return _mIncludeReadingOrderPenalties; } }
                public bool IncludeReadingOrder { get { return _mIncludeReadingOrder; } }
                public bool WriteReadingOrderReportToFiles { get { return _mWriteReadingOrderReportToFiles; } }
                public bool IncludeLineBuckets { get { return _mIncludeLineBuckets; } }
                public bool IncludeParagraphBuckets { get { return _mIncludeParagraphBuckets; } }
                public bool IncludeParagraphs { get { return _mIncludeParagraphs; } }
                public bool IncludeFinalChars { get { return _mIncludeFinalChars; } }
                public bool IncludeWordsX { get { return _mIncludeWordsX; } }
                public bool DebugHeadersAndFooters { get { return _mDebugHeadersAndFooters; } }
                public bool SaveLastResult { get { return _mSaveLastResult; } }
                public int? BlockCompressionMaxBlocksCount { get { return _mBlockCompressionMaxBlocksCount; } }

                /// <summary>
                /// Derived, not stored: true whenever a limit exists, so WithBlockCompression(0) or
                /// even a negative limit still yields true.
                /// </summary>
                public bool CompressBlockFragments { get { return BlockCompressionMaxBlocksCount != null; } }
                
                public ReadingOrderBound.NodeType ReadingOrderNodeType { get { return _mReadingOrderNodeType; } }
                public List<List<Rectangle>> TextHeaderBoundingBoxesByPage { get { return _mTextHeaderBoundingBoxesByPage; } }

                /// <summary>
                /// Leaves every flag false and the limit null, and sets the node type to the enum's
                /// zero value, which matches BlockFragments only if that member is zero.
                /// </summary>
                public TextExtractionConfig()
                {
                }

                /// <summary>
                /// The parameter order differs from the field and property order (includeWords
                /// comes after includeGutters, saveLastResult before debugHeadersAndFooters), and
                /// most parameters are bools, so a positional call with two arguments swapped still
                /// compiles and silently exchanges the two settings; Build must keep this exact
                /// order.
                /// </summary>
                public TextExtractionConfig(
                    bool includeBoundsAndSizes,
                    bool includeTextCharacters,
                    bool includeLineFragments,
                    bool includeClassification,
                    bool includeWatermarkClassification,
                    bool classifyWatermarks,
                    bool includeObstacles,
                    bool includeRawBlockFragments,
                    bool includeGutters,
                    bool includeWords,
                    int? blockCompressionMaxBlocksCount,
                    bool includeReadingOrderInputs,
                    bool writeReadingOrderReportToFiles,
                    bool includeReadingOrderReport,
                    bool includeReadingOrderPenalties,
                    bool includeReadingOrder,
                    bool includeLineBuckets,
                    bool includeParagraphBuckets,
                    bool includeParagraphs,
                    bool includeFinalChars,
                    bool includeWordsX,
                    bool saveLastResult,
                    bool debugHeadersAndFooters,
                    ReadingOrderBound.NodeType readingOrderNodeType = ReadingOrderBound.NodeType.BlockFragments,
                    List<List<Rectangle>> textHeaderBoundingBoxesByPage = null
                )
                {
                    _mIncludeBoundsAndSizes = includeBoundsAndSizes;
                    _mIncludeTextCharacters = includeTextCharacters;
                    _mIncludeLineFragments = includeLineFragments;
                    _mIncludeClassification = includeClassification;
                    _mIncludeWatermarkClassification = includeWatermarkClassification;
                    _mClassifyWatermarks = classifyWatermarks;
                    _mIncludeObstacles = includeObstacles;
                    _mIncludeRawBlockFragments = includeRawBlockFragments;
                    _mIncludeGutters = includeGutters;
                    _mIncludeWords = includeWords;
                    _mBlockCompressionMaxBlocksCount = blockCompressionMaxBlocksCount;
                    _mIncludeReadingOrderInputs = includeReadingOrderInputs;
                    _mWriteReadingOrderReportToFiles = writeReadingOrderReportToFiles;
                    _mIncludeReadingOrderReport = includeReadingOrderReport;
                    _mIncludeReadingOrderPenalties = includeReadingOrderPenalties;
                    _mIncludeReadingOrder = includeReadingOrder;
                    _mIncludeLineBuckets = includeLineBuckets;
                    _mIncludeParagraphBuckets = includeParagraphBuckets;
                    _mIncludeParagraphs = includeParagraphs;
                    _mIncludeFinalChars = includeFinalChars;
                    _mIncludeWordsX = includeWordsX;
                    _mSaveLastResult = saveLastResult;
                    _mReadingOrderNodeType = readingOrderNodeType;
                    _mDebugHeadersAndFooters = debugHeadersAndFooters;
                    // Stores the caller's list reference as is, so later changes to that list, by
                    // the builder's caller or anyone else, are visible through this config.
                    _mTextHeaderBoundingBoxesByPage = textHeaderBoundingBoxesByPage;
                }
            }

            /// <summary>
            /// Every property starts false and the limit starts null. The With methods only switch
            /// things on or set values, and none switches anything back off, so the only way to
            /// clear a flag is to set its property directly. Build can be called repeatedly; each
            /// call creates a new config from the current state without resetting the builder.
            /// </summary>
            public class TextExtractionConfigBuilder
            {
                public bool IncludeBoundsAndSizes { get; set; }
                public bool IncludeTextCharacters { get; set; }
                public bool IncludeLineFragments { get; set; }
                public bool IncludeWords { get; set; }
                public bool IncludeClassification { get; set; }
                public bool IncludeWatermarkClassification { get; set; }
                public bool ClassifyWatermarks { get; set; }
                public bool IncludeObstacles { get; set; }
                public bool IncludeRawBlockFragments { get; set; }
                public bool IncludeGutters { get; set; }
                public bool IncludeReadingOrderInputs { get; set; }
                /// <summary>
                /// Stays null, meaning no compression, until WithBlockCompression or direct
                /// assignment sets it.
                /// </summary>
                public int? BlockCompressionMaxBlocksCount { get; set; }
                public bool IncludeReadingOrderReport { get; set; }
                public bool IncludeReadingOrderPenalties { get; set; }
                public bool IncludeReadingOrder { get; set; }
                public bool WriteReadingOrderReportToFiles { get; set; }
                public bool IncludeLineBuckets { get; set; }
                public bool IncludeParagraphBuckets { get; set; }
                public bool IncludeParagraphs { get; set; }
                public bool IncludeFinalChars { get; set; }
                public bool IncludeWordsX { get; set; }
                public bool DebugHeadersAndFooters { get; set; }
                public bool SaveLastResult { get; set; }

                /// <summary>
                /// Sets exactly seventeen Include flags to true. It leaves ClassifyWatermarks,
                /// WriteReadingOrderReportToFiles, IncludeWordsX, DebugHeadersAndFooters,
                /// SaveLastResult, the compression limit, the node type and the header bounds as
                /// they were, so those still need their own calls.
                /// </summary>
                public TextExtractionConfigBuilder WithAllExtensions()
                {
                    IncludeBoundsAndSizes = true;
                    IncludeTextCharacters = true;
                    IncludeLineFragments = true;
                    IncludeWords = true;
                    IncludeClassification = true;
                    IncludeWatermarkClassification = true;
                    IncludeObstacles = true;
                    IncludeRawBlockFragments = true;
                    IncludeGutters = true;
                    IncludeReadingOrderInputs = true;
                    IncludeReadingOrder = true;
                    IncludeReadingOrderReport = true;
                    IncludeReadingOrderPenalties = true;
                    IncludeLineBuckets = true;
                    IncludeParagraphBuckets = true;
                    IncludeParagraphs = true;
                    IncludeFinalChars = true;
                    return this;
                }

                /// <summary>
                /// Switches on the raw block fragments, the reading order and its penalties
                /// together; any of them already set stays true, and other flags are unaffected.
                /// </summary>
                public TextExtractionConfigBuilder WithReadingOrderData()
                {
                    IncludeRawBlockFragments = true;
                    IncludeReadingOrder = true;
                    IncludeReadingOrderPenalties = true;
                    return this;
                }

                /// <summary>
                /// Touches only ClassifyWatermarks; IncludeClassification and
                /// IncludeWatermarkClassification keep whatever values they already had.
                /// </summary>
                public TextExtractionConfigBuilder WithClassifications()
                {
                    ClassifyWatermarks = true;
                    return this;
                }

                /// <summary>
                /// The limit is stored without any range check, and the last call wins; for
                /// example, WithBlockCompression(5) followed by WithBlockCompression(2) leaves 2,
                /// and either call makes CompressBlockFragments true in the built config.
                /// </summary>
                public TextExtractionConfigBuilder WithBlockCompression(int limit)
                {
                    BlockCompressionMaxBlocksCount = limit;
                    return this;
                }

                /// <summary>
                /// Sets one of the three flags WithReadingOrderData sets, so calling both changes
                /// nothing beyond what WithReadingOrderData alone does.
                /// </summary>
                public TextExtractionConfigBuilder WithReadingOrderPenalties()
                {
                    IncludeReadingOrderPenalties = true;
                    return this;
                }

                /// <summary>
                /// Turns on both the flag for writing the report to files and the flag for
                /// including it in the result, so the two settings cannot be switched on separately
                /// through this method.
                /// </summary>
                public TextExtractionConfigBuilder WithReadingOrderReports()
                {
                    WriteReadingOrderReportToFiles = true;
                    IncludeReadingOrderReport = true;
                    return this;
                }

                /// <summary>
                /// Starts at the same BlockFragments value the config constructor uses by default,
                /// and no public property exposes it. The only way to change it is
                /// WithLineFragmentReadingOrder, and nothing switches it back.
                /// </summary>
                private ReadingOrderBound.NodeType _mReadingOrderNodeType =
                    ReadingOrderBound.NodeType.BlockFragments;

                public TextExtractionConfigBuilder WithLineFragmentReadingOrder()
                {
                    _mReadingOrderNodeType = ReadingOrderBound.NodeType.LineFragments;
                    return this;
                }

                /// <summary>
                /// Remains null until WithTextHeaderBounds is called, and Build then hands that
                /// null on to the config.
                /// </summary>
                private List<List<Rectangle>> _headerBounds;

                /// <summary>
                /// Keeps the given list by reference and accepts null, and a later call replaces
                /// the earlier one; each built config then shares whatever list was set at the time
                /// Build ran.
                /// </summary>
                public TextExtractionConfigBuilder WithTextHeaderBounds(List<List<Rectangle>> textHeaderBoundingBoxesByPage)
                {
                    _headerBounds = textHeaderBoundingBoxesByPage;
                    return this;
                }

                public TextExtractionConfigBuilder WithExtendedWords()
                {
                    IncludeWordsX = true;
                    return this;
                }

                public TextExtractionConfigBuilder WithHeaderFooterDebugOutput()
                {
                    DebugHeadersAndFooters = true;
                    return this;
                }

                /// <summary>
                /// Passes the current values positionally in the constructor's parameter order, not
                /// in the order the properties are declared, which is why IncludeWords appears
                /// after IncludeGutters here; the node type and header bounds come from the private
                /// fields rather than from properties.
                /// </summary>
                public TextExtractionConfig Build()
                {
                    return new TextExtractionConfig(
                        IncludeBoundsAndSizes,
                        IncludeTextCharacters,
                        IncludeLineFragments,
                        IncludeClassification,
                        IncludeWatermarkClassification,
                        ClassifyWatermarks,
                        IncludeObstacles,
                        IncludeRawBlockFragments,
                        IncludeGutters,
                        IncludeWords,
                        BlockCompressionMaxBlocksCount,
                        IncludeReadingOrderInputs,
                        WriteReadingOrderReportToFiles,
                        IncludeReadingOrderReport,
                        IncludeReadingOrderPenalties,
                        IncludeReadingOrder,
                        IncludeLineBuckets,
                        IncludeParagraphBuckets,
                        IncludeParagraphs,
                        IncludeFinalChars,
                        IncludeWordsX,
                        SaveLastResult,
                        DebugHeadersAndFooters,
                        _mReadingOrderNodeType,
                        _headerBounds
                        );
                }
            }
        }
    }
}
