namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Text box inline. Like <see cref="InlineShapeModel"/> it's atomic for
/// line-breaking (sized via <see cref="WidthPoints"/> + <see cref="HeightPoints"/>)
/// but carries a child <see cref="AnchoredTextBoxContent"/> for the
/// renderer to paint inside the box's frame.
/// </summary>
internal sealed record InlineTextBoxModel(
    AnchoredTextBoxContent Content,
    double WidthPoints,
    double HeightPoints) : Inline
{
    /// <summary>
    /// The primary-constructor parameter seeds this init property, so a with-expression can replace
    /// the content while width and height stay as authored.
    /// </summary>
    public AnchoredTextBoxContent Content { get; init; } = Content;
    public double WidthPoints { get; init; } = WidthPoints;
    public double HeightPoints { get; init; } = HeightPoints;
    public RunProperties? Style { get; init; }
    /// <summary>
    /// Left unset, this holds the enum's zero value rather than a chosen vocabulary.
    /// </summary>
    public DrawingVocabulary Vocabulary { get; init; }

    /// <summary>
    /// True when the box expects its height to be measured to fit the
    /// content rather than honoured to the authored height.
    /// </summary>
    public bool AutoFitHeight { get; init; }
}
