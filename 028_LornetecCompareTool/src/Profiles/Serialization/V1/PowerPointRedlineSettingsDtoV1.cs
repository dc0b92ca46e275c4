/*
 * Holds the version 1 serializable PowerPoint comparison and redline options, where a null flag
 * means the option was left unset rather than turned off.
 */
namespace Lornetec.CompareTool.Profiles.Serialization.V1
{
    /// <summary>
    /// As a record, two instances compare equal when all their property values match.
    /// </summary>
    public record PowerPointRedlineSettingsDtoV1
    {
        public bool? ShowMatchesInGreyscale { get; set; }
        public bool? AutoAdjustLayoutToResolveOverlappingEdits { get; set; }
        public bool? ShowShapeMoves { get; set; }
        /// <summary>
        /// This is the only setting that is not nullable, so an instance that never sets it holds 0
        /// instead of an unset value.
        /// </summary>
        public int ShapeMoveThreshold { get; set; }
        public bool? CompareSpeakerNotes { get; set; }
        public bool? CompareSlideNumbers { get; set; }
        public bool? CompareText { get; set; }
        public bool? CompareGroupedShapesAndSmartArt { get; set; }
        public bool? CompareTables { get; set; }
        public bool? CompareImages { get; set; }
        public bool? CompareCharts { get; set; }
        public bool? CompareMasterSlide { get; set; }
        public bool? CompareComments { get; set; }
        public bool? CompareStyles { get; set; }
    }
}
