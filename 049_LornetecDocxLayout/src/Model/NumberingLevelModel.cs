namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Fully resolved formatting for one numbering level.
/// </summary>
public sealed record NumberingLevel
{
    /// <summary>
    /// Gets the zero-based numbering level.
    /// </summary>
    public required int Level { get; init; }

    /// <summary>
    /// Gets the starting number for this level.
    /// </summary>
    public int Start { get; init; } = 1;

    /// <summary>
    /// Gets the number format.
    /// </summary>
    public NumberFormat Format { get; init; }

    /// <summary>
    /// Gets the level text template, using OOXML placeholders such as <c>%1</c>.
    /// </summary>
    public string LevelText { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether this level uses legal numbering.
    /// </summary>
    public bool IsLegal { get; init; }

    /// <summary>
    /// Gets the separator emitted after a rendered level number.
    /// </summary>
    public LevelSuffix Suffix { get; init; }

    /// <summary>
    /// Gets the level that must reset to its start when this level changes.
    /// </summary>
    public int? RestartAfterLevel { get; init; }

    /// <summary>
    /// Gets the horizontal alignment of the rendered number.
    /// </summary>
    public NumberAlignment Alignment { get; init; }

    /// <summary>
    /// Gets the paragraph start indentation, in points.
    /// </summary>
    public double? StartIndent { get; init; }

    /// <summary>
    /// Gets the paragraph end indentation, in points.
    /// </summary>
    public double? EndIndent { get; init; }

    /// <summary>
    /// Gets the first-line indentation, in points.
    /// </summary>
    public double? FirstLineIndent { get; init; }

    /// <summary>
    /// Gets tab stops inherited by paragraphs using this numbering level.
    /// </summary>
    public IReadOnlyList<TabStop> TabStops { get; init; } = [];

    /// <summary>
    /// Paragraph spacing before the numbered paragraph, in points; null means this level does not
    /// set it and the value comes from elsewhere.
    /// </summary>
    internal double? SpacingBefore { get; init; }

    /// <summary>
    /// Paragraph spacing after the numbered paragraph, in points; null leaves it unset by this
    /// level, as with the spacing before.
    /// </summary>
    internal double? SpacingAfter { get; init; }

    /// <summary>
    /// Line spacing that this level applies to its paragraphs; null means the level does not
    /// specify one.
    /// </summary>
    internal LineSpacing? LineSpacing { get; init; }

    /// <summary>
    /// Gets run properties inherited by rendered numbering text.
    /// </summary>
    public NumberingLevelRunProperties RunProperties { get; init; }

    /// <summary>
    /// Picture used as the bullet glyph instead of rendered text; null means the number or bullet
    /// comes from the level text template and number format.
    /// </summary>
    internal NumberingPictureBullet? PictureBullet { get; init; }
}

/// <summary>
/// An abstract numbering definition.
/// </summary>
/// <param name="Id">Abstract numbering definition ID.</param>
/// <param name="Levels">Resolved numbering levels.</param>
public sealed record AbstractNumberingDefinition(
    int Id,
    IReadOnlyDictionary<int, NumberingLevel> Levels)
{
    /// <summary>
    /// Gets the optional numbering definition name.
    /// </summary>
    public string? Name { get; init; }
}

/// <summary>
/// A per-instance override for a numbering level.
/// </summary>
/// <param name="StartOverride">Replacement start number.</param>
/// <param name="Level">Level-definition replacement.</param>
public sealed record LevelOverride(
    int? StartOverride,
    NumberingLevel? Level);

/// <summary>
/// A concrete <c>w:num</c> instance.
/// </summary>
/// <param name="NumId">Numbering instance ID.</param>
/// <param name="AbstractNumId">Referenced abstract numbering definition ID.</param>
/// <param name="Overrides">Level-number overrides.</param>
public sealed record NumberingInstanceDefinition(
    int NumId,
    int AbstractNumId,
    IReadOnlyDictionary<int, LevelOverride> Overrides);
