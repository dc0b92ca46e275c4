/*
 * Holds the PowerPoint comparison options as a record for serialization and copies them to and
 * from PowerPointRedlineSettings. Both conversions map the same fourteen properties one to one,
 * with no validation or defaults.
 */
using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

public record PowerPointRedlineSettingsDto
{
    public bool ShowMatchesInGreyscale { get; set; }

    public bool AutoAdjustLayoutToResolveOverlappingEdits { get; set; }

    public bool ShowShapeMoves { get; set; }

    /// <summary>
    /// Passed through as is in both directions, and no range is enforced here.
    /// </summary>
    public int ShapeMoveThreshold { get; set; }

    public bool CompareSpeakerNotes { get; set; }

    public bool CompareSlideNumbers { get; set; }

    public bool CompareText { get; set; }

    public bool CompareGroupedShapesAndSmartArt { get; set; }

    public bool CompareTables { get; set; }

    public bool CompareImages { get; set; }

    public bool CompareCharts { get; set; }

    public bool CompareMasterSlide { get; set; }

    public bool CompareComments { get; set; }

    public bool CompareStyles { get; set; }

    /// <summary>
    /// CompareStyles is the only property whose name differs from its target, and it feeds
    /// CompareTextStyling. An option added here must also be added in From, or it is lost on one
    /// leg of the round trip.
    /// </summary>
    public PowerPointRedlineSettings ToPowerPointRedlineSettings()
    {
        return new PowerPointRedlineSettings
        {
            ShowMatchesInGreyscale = ShowMatchesInGreyscale,
            AutoAdjustLayoutToResolveOverlappingEdits = AutoAdjustLayoutToResolveOverlappingEdits,
            ShowShapeMoves = ShowShapeMoves,
            ShapeMoveThreshold = ShapeMoveThreshold,
            CompareSpeakerNotes = CompareSpeakerNotes,
            CompareSlideNumbers = CompareSlideNumbers,
            CompareText = CompareText,
            CompareGroupedShapesAndSmartArt = CompareGroupedShapesAndSmartArt,
            CompareTables = CompareTables,
            CompareImages = CompareImages,
            CompareCharts = CompareCharts,
            CompareMasterSlide = CompareMasterSlide,
            CompareComments = CompareComments,
            CompareTextStyling = CompareStyles,
        };
    }

    /// <summary>
    /// Mirrors ToPowerPointRedlineSettings and reads CompareTextStyling back into CompareStyles.
    /// Converting settings to the record and back yields the same values for all fourteen mapped
    /// properties. The record also gives value equality, so two records with the same options
    /// compare equal.
    /// </summary>
    public static PowerPointRedlineSettingsDto From(PowerPointRedlineSettings powerPointRedlineSettings)
    {
        return new PowerPointRedlineSettingsDto
        {
            ShowMatchesInGreyscale = powerPointRedlineSettings.ShowMatchesInGreyscale,
            AutoAdjustLayoutToResolveOverlappingEdits = powerPointRedlineSettings
                .AutoAdjustLayoutToResolveOverlappingEdits,
            ShowShapeMoves = powerPointRedlineSettings.ShowShapeMoves,
            ShapeMoveThreshold = powerPointRedlineSettings.ShapeMoveThreshold,
            CompareSpeakerNotes = powerPointRedlineSettings.CompareSpeakerNotes,
            CompareSlideNumbers = powerPointRedlineSettings.CompareSlideNumbers,
            CompareText = powerPointRedlineSettings.CompareText,
            CompareGroupedShapesAndSmartArt = powerPointRedlineSettings.CompareGroupedShapesAndSmartArt,
            CompareTables = powerPointRedlineSettings.CompareTables,
            CompareImages = powerPointRedlineSettings.CompareImages,
            CompareCharts = powerPointRedlineSettings.CompareCharts,
            CompareMasterSlide = powerPointRedlineSettings.CompareMasterSlide,
            CompareComments = powerPointRedlineSettings.CompareComments,
            CompareStyles = powerPointRedlineSettings.CompareTextStyling,
        };
    }
}
