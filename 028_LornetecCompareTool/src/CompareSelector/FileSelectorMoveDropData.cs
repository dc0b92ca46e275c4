using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareTool.CompareSelector {
    /// <summary>
    /// Drag payload of a file moved from one file selector to the other. The drop target finds it
    /// by its type in the drag's data object and moves the file over from <see cref="SourceSide"/>.
    /// </summary>
    public sealed class FileSelectorMoveDropData {
        private FileSelectorMoveDropData(Side sourceSide) {
            SourceSide = sourceSide;
        }

        /// <summary>
        /// The side the drag started from.
        /// </summary>
        public Side SourceSide { get; }

        public static FileSelectorMoveDropData From(Side sourceSide) => new FileSelectorMoveDropData(sourceSide);
    }
}
