using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.Pptx.Redline;

/// <summary>
/// Defines the configuration of a PowerPoint redline operation.
/// </summary>
[Serializable]
public record PowerPointRedlineConfig
{
    /// <summary>
    /// true if matches should be shown in greyscale, false otherwise.
    /// </summary>
    public bool ShowMatchesInGreyscale { get; init; } = true;

    /// <summary>
    /// true if the layout should be moved to avoid overlapping redlines, false otherwise.
    /// </summary>
    public bool AutoAdjustLayoutToResolveOverlappingEdits { get; init; } = true;

    /// <summary>
    /// Settings for markup.
    /// </summary>
    public RedlineSettings MarkupSettings { get; init; } = RedlineSettings.Default;

    /// <summary>
    /// true if shape moves should be shown, false otherwise.
    /// </summary>
    public bool ShowShapeMoves { get; set; } = true;

    /// <summary>
    /// The threshold used when detecting shape moves.
    /// </summary>
    public int ShapeMoveThreshold { get; set; } = 100;

    /// <summary>
    /// true if speaker notes should be compared, false otherwise.
    /// </summary>
    public bool CompareSpeakerNotes { get; init; } = true;

    /// <summary>
    /// true if slide numbers should be compared, false otherwise.
    /// </summary>
    public bool CompareSlideNumbers { get; init; } = true;

    /// <summary>
    /// true if text should be compared, false otherwise.
    /// </summary>
    public bool CompareText { get; init; } = true;

    /// <summary>
    /// true if grouped shapes should be compared, false otherwise.
    /// </summary>
    public bool CompareGroupedShapes { get; init; } = true;

    /// <summary>
    /// true if SmartArt content should be compared, false otherwise.
    /// </summary>
    public bool CompareSmartArt { get; init; } = true;
    
    /// <summary>
    /// true if tables should be compared, false otherwise.
    /// </summary>
    public bool CompareTables { get; init; } = true;

    /// <summary>
    /// true if images should be compared, false otherwise.
    /// </summary>
    public bool CompareImages { get; init; } = true;

    /// <summary>
    /// true if charts should be compared, false otherwise.
    /// </summary>
    public bool CompareCharts { get; init; } = true;

    /// <summary>
    /// true if the master slide should be compared, false otherwise.
    /// </summary>
    public bool CompareMasterSlide { get; init; } = true;

    /// <summary>
    /// true if comments should be compared, false otherwise.
    /// </summary>
    public bool CompareComments { get; init; } = true;

    /// <summary>
    /// true if text styling should be compared, false otherwise.
    /// </summary>
    public bool CompareTextStyling { get; init; } = true;

    /// <summary>
    /// True if a change list should be generated.
    /// </summary>
    public bool GenerateChangeList { get; init; } = true;

    /// <summary>
    /// The path to write the redline to. If null, we'll default to a temp path.
    /// </summary>
    public FilePath? OutputPath { get; init; }
}
