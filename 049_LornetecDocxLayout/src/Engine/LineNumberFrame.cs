using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A section line number awaiting painting. <see cref="Bounds"/> is the paragraph-line box cached by
/// <see cref="SectionLineNumberLayout"/>; the painter draws <see cref="Text"/> at <see cref="Baseline"/>
/// right-aligned to that box's right edge.
/// </summary>
public sealed record LineNumberFrame(
    int Number,
    string Text,
    LayoutRect Bounds,
    double Baseline,
    RunProperties Style,
    ResolvedFont Font);
