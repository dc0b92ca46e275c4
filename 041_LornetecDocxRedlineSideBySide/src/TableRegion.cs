/*
 * Pairs a side with its cell paragraph ids and projected span.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.RedlineSideBySide;

internal sealed record TableRegion(
    Side Side,
    IReadOnlyList<string> CellParaIds,
    ProjectedSpan Span);
