namespace Lornetec.Docx.Layout.Model;

/// <summary>Document-level math settings.</summary>
internal sealed record MathProperties
{
    /// <summary>Math typeface. Defaults to "Cambria Math".</summary>
    public string MathFont { get; init; } = "Cambria Math";

    /// <summary>Binary-operator wrap strategy.</summary>
    public MathBreakBinary BreakBinary { get; init; }

    /// <summary>Small-fraction rendering (tight, inline-friendly fractions).</summary>
    public bool SmallFraction { get; init; }

    /// <summary>Indent of display equation from the left margin, in twips.</summary>
    public int LeftMarginTwips { get; init; }

    /// <summary>Indent of display equation from the right margin, in twips.</summary>
    public int RightMarginTwips { get; init; }

    /// <summary>Display equation justification.</summary>
    public MathJustification DefaultJustification { get; init; } = MathJustification.CenterGroup;

    /// <summary>Hanging indent applied to continuation lines after a wrap, in twips.</summary>
    public int WrapIndentTwips { get; init; } = 1440;

    /// <summary>Right-margin placement of alignment point on wrap (mmathPr/wrapRight).</summary>
    public bool WrapRight { get; init; }

    /// <summary>Limit and bound script placement on integral-like operators.</summary>
    public LimitLocation IntegralLimit { get; init; } = LimitLocation.SubSup;

    /// <summary>Limit and bound script placement on larger operators.</summary>
    public LimitLocation NaryLimit { get; init; }

    /// <summary>Shared default instance.</summary>
    public static MathProperties Default { get; } = new();
}
