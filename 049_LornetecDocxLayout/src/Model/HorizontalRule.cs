namespace Lornetec.Docx.Layout.Model;

/// <summary>Shape of a horizontal-rule's width spec.</summary>
internal enum HorizontalRuleWidthKind
{
    /// <summary>Full content width.</summary>
    Full,
    /// <summary>Fraction of the section's content width; <see cref="HorizontalRuleWidth.Value"/> is the
    /// 0.0–1.0 share.</summary>
    Percent,
}

/// <summary>Width spec for a horizontal rule. <see cref="HorizontalRuleWidthKind.Percent"/>
/// fractions are 0–1. The full-width default is <see cref="HorizontalRuleWidth.Full"/>.</summary>
internal readonly record struct HorizontalRuleWidth(HorizontalRuleWidthKind Kind, double Value)
{
    /// <summary>Full content width.</summary>
    public static HorizontalRuleWidth Full { get; } = new(HorizontalRuleWidthKind.Full, 0);

    /// <summary>Creates a percent-of-content-width rule. <paramref name="fraction"/> is the 0–1 share.</summary>
    public static HorizontalRuleWidth Percent(double fraction) => new(HorizontalRuleWidthKind.Percent, Math.Clamp(fraction, 0, 1));

    /// <summary>Resolves the width in points against a section content width.</summary>
    public double Resolve(double contentWidthPoints) => Kind switch
    {
        HorizontalRuleWidthKind.Percent => contentWidthPoints * Value,
        _ => contentWidthPoints,
    };
}

/// <summary>Single-line horizontal rule inline. Atomic for line-breaking: height is
/// <see cref="ThicknessPoints"/>, width comes from the resolved <see cref="Width"/> against
/// the line's content area, and the renderer paints a filled rect within the line box.</summary>
internal sealed record HorizontalRuleModel(
    HorizontalRuleWidth Width,
    double ThicknessPoints,
    string FillColorHex,
    HorizontalRuleAlignment Alignment) : Inline
{
    /// <summary>
    /// For a Percent width, Resolve multiplies the content width by the stored share, e.g. 0.5
    /// against 468 points gives 234 points.
    /// </summary>
    public HorizontalRuleWidth Width { get; init; } = Width;
    /// <summary>
    /// This is the inline's height for line-breaking, so a zero thickness yields a rule that takes
    /// no vertical space.
    /// </summary>
    public double ThicknessPoints { get; init; } = ThicknessPoints;
    /// <summary>
    /// Kept as the authored hex string; nothing here checks its format.
    /// </summary>
    public string FillColorHex { get; init; } = FillColorHex;
    public HorizontalRuleAlignment Alignment { get; init; } = Alignment;
    /// <summary>
    /// Null when the rule carries no run formatting of its own.
    /// </summary>
    public RunProperties? Style { get; init; }
}
