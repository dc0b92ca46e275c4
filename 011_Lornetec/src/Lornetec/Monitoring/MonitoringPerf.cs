/*
 * Names of timed phases for performance reports: file download and load, compare completion,
 * conversion, alignment and diff steps, and extraction stages. Every value comes from nameof, so
 * it equals its member name and renaming a member changes the reported name.
 */
namespace Lornetec.Monitoring
{
    public static class MonitoringPerf
    {
        public const string FilesDownload = nameof(FilesDownload);
        public const string FilesLoad = nameof(FilesLoad);

        public const string TrackChangesCompareCompleted = nameof(TrackChangesCompareCompleted);

        public const string ConversionFinished = nameof(ConversionFinished);

        public const string TextAlign = nameof(TextAlign);
        public const string Highlights = nameof(Highlights);
        public const string ScrollingAlignment = nameof(ScrollingAlignment);
        public const string ResultsBuild = nameof(ResultsBuild);
        public const string DiffBodyText = nameof(DiffBodyText);
        public const string DiffPageSpecificText = nameof(DiffPageSpecificText);
        public const string OperationsGrouping = nameof(OperationsGrouping);

        /// <summary>
        /// Extraction stages in one group; the left and right post-processing names put the side
        /// first, unlike the Left/Right suffixes in other constant classes.
        /// </summary>
        public const string ExtractTextCharacters = nameof(ExtractTextCharacters);
        public const string ExtractReadyReadingOrder = nameof(ExtractReadyReadingOrder);
        public const string ExtractLineFragments = nameof(ExtractLineFragments);
        public const string ExtractObstacles = nameof(ExtractObstacles);
        public const string ExtractClassification = nameof(ExtractClassification);
        public const string ExtractReadingOrder = nameof(ExtractReadingOrder);
        public const string RightExtractPostProc = nameof(RightExtractPostProc);
        public const string LeftExtractPostProc = nameof(LeftExtractPostProc);
        public const string PostProcessing = nameof(PostProcessing);

    }
}
