using System.Collections.Generic;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>The template's normal font: family, size in points and glyph widths.</summary>
public sealed record TemplateNormalFont(string Family, double SizePt, IReadOnlyList<int> Widths);
