namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>
/// The math styles of TeXbook Chapter 17 by nesting level; subscripts are cramped while
/// superscripts keep the enclosing style's cramp.
/// </summary>
/// <param name="Level">The script nesting level, 0 outside any script.</param>
/// <param name="Display">Whether the style is display style.</param>
/// <param name="Cramped">Whether superscripts are shifted up less.</param>
internal readonly record struct MathStyle(int Level, bool Display, bool Cramped)
{
    /// <summary>The cramped style a subscript adopts, one level smaller.</summary>
    public MathStyle Sub() => new MathStyle(this.Level + 1, false, true);

    /// <summary>The style a superscript adopts, one level smaller, keeping the enclosing cramp.</summary>
    public MathStyle Sup() => new MathStyle(this.Level + 1, false, this.Cramped);

    /// <summary>This style with the Cramped flag set, used beneath horizontal over- and underbars.</summary>
    public MathStyle Cramp() => this with { Cramped = true };

    /// <summary>The style of a fraction's numerator (<paramref name="numerator"/>) or denominator.</summary>
    /// <param name="numerator">Whether the numerator is being laid out.</param>
    public MathStyle Fraction(bool numerator) =>
        new MathStyle(this.Level, false, numerator ? this.Cramped : true);
}
