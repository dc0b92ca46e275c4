using System;

namespace Lornetec.Docx.Common.Settings
{
    /// <summary>
    /// Settings for redline Powerpoint documents.
    /// </summary>
    [Serializable]
    public record PowerPointRedlineSettings
    {
        /// <summary>
        /// If true, matches are displayed in a shade of grey
        /// to make it clear that text changes are not visible
        /// in that slide segment.
        /// </summary>
        public bool ShowMatchesInGreyscale { get; set; }

        /// <summary>
        /// Set to true to automatically position existing objects to prevent overlap between segments.
        /// </summary>
        public bool AutoAdjustLayoutToResolveOverlappingEdits { get; set; }

        /// <summary>
        /// When true, shape move operations will be marked up.
        /// </summary>
        public bool ShowShapeMoves { get; set; }

        /// <summary>
        /// Minimum distance between two shapes' position to consider a move as an operation.
        /// Expressed in points.
        /// </summary>
        public int ShapeMoveThreshold { get; set; }

        /// <summary>
        /// Compare speaker notes.
        /// </summary>
        public bool CompareSpeakerNotes { get; set; }

        /// <summary>
        /// Compare slide numbering.
        /// </summary>
        public bool CompareSlideNumbers { get; set; }

        /// <summary>
        /// Compare text.
        /// </summary>
        public bool CompareText { get; set; }

        /// <summary>
        /// Compare grouped shapes and SmartArt.
        /// </summary>
        public bool CompareGroupedShapesAndSmartArt { get; set; }

        /// <summary>
        /// Compare tables.
        /// </summary>
        public bool CompareTables { get; set; }

        /// <summary>
        /// Compare images.
        /// </summary>
        public bool CompareImages { get; set; }

        /// <summary>
        /// Compare charts.
        /// </summary>
        public bool CompareCharts { get; set; }

        /// <summary>
        /// Compare master slide.
        /// </summary>
        public bool CompareMasterSlide { get; set; }

        /// <summary>
        /// Compare comments.
        /// </summary>
        public bool CompareComments { get; set; }

        /// <summary>
        /// Compare text styling.
        /// </summary>
        public bool CompareTextStyling { get; set; }

        /// <inheritdoc cref="PowerPointRedlineSettings"/>
        public PowerPointRedlineSettings()
        {
            // Members not set here keep their language defaults:
            // AutoAdjustLayoutToResolveOverlappingEdits, ShowShapeMoves, CompareCharts,
            // CompareMasterSlide, CompareComments and CompareTextStyling start false, and
            // ShapeMoveThreshold starts at 0 points. Unlike the Excel settings, these use set
            // accessors, so an instance can be changed after construction, and every holder of
            // that reference sees the change.
            ShowMatchesInGreyscale = true;
            CompareSpeakerNotes = true;
            CompareSlideNumbers = true;
            // Text is compared by default, but CompareTextStyling is not, so formatting-only edits
            // are not compared unless it is turned on.
            CompareText = true;
            CompareGroupedShapesAndSmartArt = true;
            CompareTables = true;
            CompareImages = true;
        }
    }
}
