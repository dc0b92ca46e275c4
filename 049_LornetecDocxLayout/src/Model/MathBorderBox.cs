namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Draws <see cref="Flags"/> strokes around <see cref="Base"/> (<c>m:borderBox</c>); a side whose
/// stroke is hidden by the flags draws nothing there.
/// </summary>
internal sealed record MathBorderBox(MathArgument Base, MathBorderBoxFlags Flags) : MathNode;
