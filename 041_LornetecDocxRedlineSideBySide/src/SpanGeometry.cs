using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Primitives;

namespace Lornetec.Docx.RedlineSideBySide;

/// <param name="Span">The projected text span being measured.</param>
/// <param name="Regions">Its resolved regions.</param>
internal sealed record SpanGeometry(
    ProjectedSpan Span,
    IReadOnlyList<SimpleRegion> Regions);
