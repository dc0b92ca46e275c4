namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// The typographic state of a math run, derived from OMML (<c>m:rPr</c>)
/// and the ambient state of the host equation.
/// </summary>
/// <param name="Normal">The <c>m:nor</c> state.</param>
/// <param name="Script">The script style in effect, <see cref="MathScript.Roman"/> when unshifted.</param>
/// <param name="Style">The math style atoms are laid out in.</param>
internal sealed record MathRunStyle(bool Normal, MathScript Script, MathStyleKind Style)
{
    /// <summary>Roman script in italic style — the fallback for an unstyled run.</summary>
    public static MathRunStyle Default { get; } = new(
        Normal: false,
        Script: MathScript.Roman,
        Style: MathStyleKind.Italic);
}

/// <summary>
/// Forced line break of an equation, from <c>m:brk</c>.
/// </summary>
/// <param name="AlignAt">Alignment point for following lines, or <see langword="null"/> for <c>m:brk</c> without <c>alnAt</c>.</param>
internal sealed record MathBreak(int? AlignAt)
{
}
