using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Drawing;

/// <summary>
/// A diagram's three extracted parts: the drawing, data and colours roots.
/// </summary>
internal sealed record DiagramParts(
    OpenXmlElement Drawing,
    OpenXmlElement Data,
    OpenXmlElement Colors) : GraphicFrameParts;

/// <summary>
/// A chart's root element: the whole `c:chartSpace`, kept so the parser can read any part of it.
/// </summary>
internal sealed record ChartParts(OpenXmlElement ChartSpace) : GraphicFrameParts;

/// <summary>
/// Base record so a graphic frame can carry either diagram or chart parts.
/// </summary>
internal abstract record GraphicFrameParts;
