/*
 * Immutable set of boolean switches for one comparison, filled once through the constructor.
 * Callers usually build one with ComparisonAlgoParamsBuilder. ComparisonAlgoParamsResolver then
 * creates a new instance that merges it with ComparisonAlgoConfig.
 */
using JetBrains.Annotations;

namespace Lornetec.PDF.Common
{
    [PublicAPI]
    public class ComparisonAlgoParams
    {
        /// <summary>
        /// The arguments are positional and all bool, so swapping two at a call site compiles
        /// silently. Keep this order in step with the builder and resolver calls.
        /// </summary>
        public ComparisonAlgoParams(
            bool includeMatches,
            bool includeStyleChanges,
            bool detectTables,
            bool detectBulletPoints,
            bool outputChangesV2Plus,
            bool enableHeaderFooterDetection,
            bool useCvsReadingOrder,
            bool enableMoves,
            bool enableTrackChanges)
        {
            IncludeMatches = includeMatches;
            IncludeStyleChanges = includeStyleChanges;
            this.DetectTables = detectTables;
            DetectBulletPoints = detectBulletPoints;
            this.OutputChangesV2Plus = outputChangesV2Plus;
            this.EnableHeaderFooterDetection = enableHeaderFooterDetection;
            this.UseCvsReadingOrder = useCvsReadingOrder;
            this.EnableMoves = enableMoves;
            this.EnableTrackChanges = enableTrackChanges;
        }

        public bool IncludeMatches { get; }

        public bool IncludeStyleChanges { get; }

        public bool DetectTables { get; }

        public bool DetectBulletPoints { get; }

        public bool OutputChangesV2Plus { get; }

        public bool EnableHeaderFooterDetection { get; }

        public bool UseCvsReadingOrder { get; }

        public bool EnableMoves { get; }

        public bool EnableTrackChanges { get; }
    }
}
