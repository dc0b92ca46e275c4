namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Vector-drawing or picture inline. Atomic for line-breaking: width and
/// height come from the shape's authored extent in points. The renderer
/// paints <see cref="Content"/> inside the rect
/// <c>(0,0)-(WidthPoints,HeightPoints)</c>.
/// </summary>
internal sealed record InlineShapeModel(
    AnchoredObjectContent Content,
    double WidthPoints,
    double HeightPoints) : Inline
{
    /// <summary>
    /// Re-declared with init so with-expressions can swap the drawn content without touching the
    /// authored extent.
    /// </summary>
    public AnchoredObjectContent Content { get; init; } = Content;
    public double WidthPoints { get; init; } = WidthPoints;
    public double HeightPoints { get; init; } = HeightPoints;
    public RunProperties? Style { get; init; }
    /// <summary>
    /// Defaults to the enum's zero value when the builder does not set it.
    /// </summary>
    public DrawingVocabulary Vocabulary { get; init; }
}
