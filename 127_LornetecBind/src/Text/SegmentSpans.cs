/*
 * Pairs a page index with a read-only list of that page's hit spans.
 */
using System.Collections.Generic;

namespace Lornetec.Bind.Text;

public sealed record class SegmentSpans(int PageIndex, IReadOnlyList<HitSpan> Spans);
