using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>Tab decoration fill drawn from the tab position at <paramref name="StartX"/> to <paramref name="EndX"/>. The style and font come from the tab run, so the decoration shares that run's formatting.</summary>
/// <param name="StartX">X position the decoration begins at.</param>
/// <param name="EndX">X position the decoration extends to.</param>
/// <param name="Style">Lornetec.Docx.Layout.Model.RunProperties of the tab run.</param>
/// <param name="Font">Lornetec.Docx.Layout.Fonts.ResolvedFont resolved for the tab run.</param>
internal sealed record TabDecorationFill(
    double StartX,
    double EndX,
    RunProperties Style,
    ResolvedFont Font);
