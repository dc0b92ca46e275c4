/*
 * Holds the slide-deck comparison settings in a flat, nullable form for storing inside a version-2
 * profile, with one private field behind a plain get/set property for each setting. The static
 * From method builds an instance from a PowerPointRedlineSettings object and copies all fourteen
 * values one to one, apart from the one member stored under a different name. Because the type is
 * a record, two instances compare equal when every backing field holds the same value.
 */
using Lornetec.Docx.Common.Settings;
namespace Lornetec.CompareTool.Profiles.Serialization.V2;

/// <summary>
/// Record equality covers the private fields, so adding a field here also changes what counts as an
/// equal instance.
/// </summary>
public record PowerPointRedlineSettingsDtoV2
{
    /// <summary>
    /// Each field is nullable, so an instance created with new and no initializer has every setting
    /// null, which is a state distinct from false or zero.
    /// </summary>
    private bool? _showMatchesInGreyscale;
    private bool? _autoAdjustLayoutToResolveOverlappingEdits;
    private bool? _showShapeMoves;
    private int? _shapeMoveThreshold;
    private bool? _compareSpeakerNotes;
    private bool? _compareSlideNumbers;
    private bool? _compareText;
    private bool? _compareGroupedShapesAndSmartArt;
    private bool? _compareTables;
    private bool? _compareImages;
    private bool? _compareCharts;
    private bool? _compareMasterSlide;
    private bool? _compareComments;
    private bool? _compareStyles;

    public bool? ShowMatchesInGreyscale
    {
        get => _showMatchesInGreyscale;
        set => _showMatchesInGreyscale = value;
    }

    public bool? AutoAdjustLayoutToResolveOverlappingEdits
    {
        get => _autoAdjustLayoutToResolveOverlappingEdits;
        set => _autoAdjustLayoutToResolveOverlappingEdits = value;
    }

    public bool? ShowShapeMoves
    {
        get => _showShapeMoves;
        set => _showShapeMoves = value;
    }

    /// <summary>
    /// This is the only numeric setting, and nothing here bounds it, so zero, negative or very
    /// large values pass through unchanged.
    /// </summary>
    public int? ShapeMoveThreshold
    {
        get => _shapeMoveThreshold;
        set => _shapeMoveThreshold = value;
    }

    public bool? CompareSpeakerNotes
    {
        get => _compareSpeakerNotes;
        set => _compareSpeakerNotes = value;
    }

    public bool? CompareSlideNumbers
    {
        get => _compareSlideNumbers;
        set => _compareSlideNumbers = value;
    }

    public bool? CompareText
    {
        get => _compareText;
        set => _compareText = value;
    }

    public bool? CompareGroupedShapesAndSmartArt
    {
        get => _compareGroupedShapesAndSmartArt;
        set => _compareGroupedShapesAndSmartArt = value;
    }

    public bool? CompareTables
    {
        get => _compareTables;
        set => _compareTables = value;
    }

    public bool? CompareImages
    {
        get => _compareImages;
        set => _compareImages = value;
    }

    public bool? CompareCharts
    {
        get => _compareCharts;
        set => _compareCharts = value;
    }

    public bool? CompareMasterSlide
    {
        get => _compareMasterSlide;
        set => _compareMasterSlide = value;
    }

    public bool? CompareComments
    {
        get => _compareComments;
        set => _compareComments = value;
    }

    /// <summary>
    /// From fills this from CompareTextStyling, so code that reads stored data must look for this
    /// name rather than the source name.
    /// </summary>
    public bool? CompareStyles
    {
        get => _compareStyles;
        set => _compareStyles = value;
    }

    /// <summary>
    /// Storage form of the slide-deck settings; CompareTextStyling is stored as CompareStyles.
    /// </summary>
    public static PowerPointRedlineSettingsDtoV2 From(PowerPointRedlineSettings settings)
    {
        // Every line reads from the settings argument, so passing null throws
        // NullReferenceException before any instance is returned. A new member added to both types
        // needs its own line here, or it stays null in the stored form.
        return new PowerPointRedlineSettingsDtoV2
        {
            ShowMatchesInGreyscale = settings.ShowMatchesInGreyscale,
            AutoAdjustLayoutToResolveOverlappingEdits = settings.AutoAdjustLayoutToResolveOverlappingEdits,
            ShowShapeMoves = settings.ShowShapeMoves,
            ShapeMoveThreshold = settings.ShapeMoveThreshold,
            CompareSpeakerNotes = settings.CompareSpeakerNotes,
            CompareSlideNumbers = settings.CompareSlideNumbers,
            CompareText = settings.CompareText,
            CompareGroupedShapesAndSmartArt = settings.CompareGroupedShapesAndSmartArt,
            CompareTables = settings.CompareTables,
            CompareImages = settings.CompareImages,
            CompareCharts = settings.CompareCharts,
            CompareMasterSlide = settings.CompareMasterSlide,
            CompareComments = settings.CompareComments,
            CompareStyles = settings.CompareTextStyling,
        };
    }
}
