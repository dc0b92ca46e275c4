using SkiaSharp;

namespace Lornetec.Docx.Layout.Fitting;

/// <summary>One line's geometry for painting, relative to the paragraph's top edge.</summary>
public sealed record MeasuredLine(
    int LineIndex,
    string Text,
    double Top,          // y of the line box's top edge
    double Height,       // line box height
    double Baseline,     // y of the text baseline
    double LeftX,        // x of the line's left edge
    double NaturalWidth, // unjustified advance width of the line's text
    double LaidWidth,    // width after justification
    bool Justified,      // the line stretches to the right margin
    int ExpandableSpaces,   // expansion-gap count on the line
    double SpaceExpansion); // additional points added to each such gap when Justified

/// <summary>The measured geometry of a fitted paragraph, ready for painting.</summary>
public sealed record MeasuredParagraph(IReadOnlyList<MeasuredLine> Lines, double Height);
