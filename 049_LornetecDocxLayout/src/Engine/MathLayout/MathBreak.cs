using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>
/// One break's landing: the printed line ends at <paramref name="LineEnd"/> and the continuation's
/// own printed start is at <paramref name="NextStart"/>.
/// </summary>
internal readonly record struct MathBreak(double LineEnd, double NextStart, bool Nested = false);
