namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// An inline picture. Atomic for line-breaking: width and height are the declared extent in
/// points. A null <see cref="Image"/> is a placeholder frame at that extent.
/// </summary>
internal sealed record ImageRunModel(
    ImageRef? Image,
    double WidthPoints,
    double HeightPoints,
    DrawingImageProperties? DrawingProperties = null) : Inline
{
    /// <summary>Crop, transform and colour controls; the identity when none were read.</summary>
    public DrawingImageProperties Drawing { get; init; } = DrawingProperties ?? DrawingImageProperties.Default;

    /// <summary>The character formatting of the run the picture sits in.</summary>
    public RunProperties? Style { get; init; }

    /// <summary>True when this picture is a numbering (picture bullet) label.</summary>
    internal bool IsNumberingLabel { get; init; }

    /// <summary>Which drawing vocabulary the picture came from.</summary>
    public DrawingVocabulary Vocabulary { get; init; }

    /// <summary>Effect extent reserved above the picture, in points.</summary>
    public double EffectExtentTopPoints { get; set; }

    /// <summary>Effect extent reserved below the picture, in points.</summary>
    public double EffectExtentBottomPoints { get; set; }
}
