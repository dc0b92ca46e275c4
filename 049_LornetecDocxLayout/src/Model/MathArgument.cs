namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// One OMML argument's child sequence.
/// </summary>
/// <param name="Children">The argument's math children, in source order — possibly empty.</param>
/// <param name="SizeDelta">The change of the argument's size level, <c>0</c> when unchanged.</param>
internal sealed record MathArgument(IReadOnlyList<MathNode> Children, int SizeDelta = 0)
{
    /// <summary>The shared empty argument used when a required argument element is absent.</summary>
    public static MathArgument Empty { get; } = new([], 0);
}

/// <summary>
/// A node of the OMML math tree.
/// </summary>
internal abstract record MathNode
{
}

/// <summary>A run of math text.</summary>
/// <param name="Text">The run text.</param>
/// <param name="MathStyle">The resolved math run formatting state.</param>
/// <param name="Properties">The run properties of the host run.</param>
internal sealed record MathRun(string Text, MathRunStyle MathStyle, RunProperties Properties) : MathNode
{
    /// <summary>Forced math line break before this run, or <see langword="null"/> for no break.</summary>
    public MathBreak? Break { get; init; }

    /// <summary>Whether the run was literal math text (<c>m:t</c>).</summary>
    public bool Literal { get; init; }
}

/// <summary>Two arguments separated by a bar.</summary>
/// <param name="Type">The <see cref="FractionType"/> layout mode.</param>
/// <param name="Numerator">The argument shown above the bar.</param>
/// <param name="Denominator">The argument shown below the bar.</param>
internal sealed record MathFraction(FractionType Type, MathArgument Numerator, MathArgument Denominator) : MathNode;

/// <summary>A radical sign over a base argument with an optional small degree argument in its notch.</summary>
/// <param name="Degree">The degree argument rendered in the radical's notch.</param>
/// <param name="Base">The expression under the radical bar.</param>
/// <param name="HideDegree">Whether the degree is hidden.</param>
internal sealed record MathRadical(MathArgument Degree, MathArgument Base, bool HideDegree) : MathNode;
