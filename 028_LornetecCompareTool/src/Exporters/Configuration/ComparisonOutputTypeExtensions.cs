using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.Exporters.Configuration
{
    /// <summary>
    ///     Extension methods for ComparisonOutputType to provide legacy compatibility.
    /// </summary>
    public static class ComparisonOutputTypeExtensions
    {
        /// <summary>
        ///     Convert legacy ComparisonOutput to new ComparisonOutputType.
        /// </summary>
        public static ComparisonOutputType ToComparisonOutputType(this ComparisonOutput legacyOutput)
        {
            // Any value outside the three known ones maps to Redline rather than throwing.
            return legacyOutput switch
            {
                ComparisonOutput.Lornetec => ComparisonOutputType.SideBySide,
                ComparisonOutput.Redline => ComparisonOutputType.Redline,
                ComparisonOutput.TrackChangesWord => ComparisonOutputType.TrackChanges,
                _ => ComparisonOutputType.Redline // Default to redline for unknown values
            };
        }

        /// <summary>
        ///     Convert new ComparisonOutputType back to legacy ComparisonOutput for compatibility.
        /// </summary>
        public static ComparisonOutput ToLegacyComparisonOutput(this ComparisonOutputType outputType)
        {
            // Same Redline fallback as above, so both directions agree for the three known values;
            // an unknown value sent one way and back ends as Redline.
            return outputType switch
            {
                ComparisonOutputType.SideBySide => ComparisonOutput.Lornetec,
                ComparisonOutputType.Redline => ComparisonOutput.Redline,
                ComparisonOutputType.TrackChanges => ComparisonOutput.TrackChangesWord,
                _ => ComparisonOutput.Redline
            };
        }

        /// <summary>
        ///     Get display-friendly description for comparison output type.
        /// </summary>
        public static string GetDescription(this ComparisonOutputType outputType)
        {
            // Only for display; the texts are fixed here and not taken from the localized
            // resources used elsewhere in the dialog.
            return outputType switch
            {
                ComparisonOutputType.SideBySide => "Side-by-Side PDF Comparison",
                ComparisonOutputType.Redline => "Redline Comparison",
                ComparisonOutputType.TrackChanges => "Track Changes Comparison",
                _ => "Unknown Comparison Type"
            };
        }
    }
}
