using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>Dot/dash/underscore tab-leader fill drawn from the tab position at <paramref name="StartX"/> to <paramref name="EndX"/>. The style and font come from the tab run, so the leader shares that run's formatting.</summary>
/// <param name="StartX">X position the leader fill begins at.</param>
/// <param name="EndX">X position the leader fill extends to.</param>
/// <param name="Leader">Lornetec.Docx.Layout.Model.TabLeader kind to draw.</param>
/// <param name="Style">Lornetec.Docx.Layout.Model.RunProperties of the tab run.</param>
/// <param name="Font">Lornetec.Docx.Layout.Fonts.ResolvedFont resolved for the tab run.</param>
/// <param name="AnchorX">Optional X the leader's dot placement is aligned to; null anchors the dots at <paramref name="StartX"/>.</param>
internal sealed record LeaderFill(
    double StartX,
    double EndX,
    TabLeader Leader,
    RunProperties Style,
    ResolvedFont Font,
    double? AnchorX = null);
