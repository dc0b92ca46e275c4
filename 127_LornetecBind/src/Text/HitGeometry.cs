/*
 * Turns a span of text offsets into highlight geometry over a page's glyph list. InRange finds the
 * overlapping glyph indexes by binary search on TextStart, and GroupedGlyphRects merges
 * consecutive glyphs into runs that share a line. Each run then yields a rectangle in its own
 * rotated frame: around glyph boxes (Boxes), around boxes and cells (Rects), or clipped clear of
 * other glyphs' cells (GlyphRects), which needs a spatial grid cached per glyph list. Identity and
 * Confidence read per-glyph values over the same ranges, and the multi-span overloads return null
 * when any span fails.
 */
using System.Runtime.CompilerServices;

namespace Lornetec.Bind.Text;

public static class HitGeometry
{
	/// <summary>
	/// Keyed by the glyph list instance, so a grid is built on the first GlyphRects call for a list
	/// and reused afterwards; it reflects the contents the list had when it was built.
	/// </summary>
	private static readonly ConditionalWeakTable<IReadOnlyList<Glyph>, DocumentGlyphGrid> DocumentGlyphGrids = new();

	/// <summary>
	/// One quad per run, each enclosing the glyph boxes together with their cells (or just the box
	/// where a glyph has no cell).
	/// </summary>
	public static IReadOnlyList<Quad> Rects(IReadOnlyList<Glyph> glyphs, HitSpan range)
	{
		var result = new List<Quad>();
		result.AddRange(GroupedGlyphRects(glyphs, InRange(glyphs, range)).Runs.Select(static l => l.RectQuad()));
		return result.Freeze();
	}

	public static IReadOnlyList<Quad> Rects(IReadOnlyList<Glyph> glyphs, IEnumerable<int> indexes)
	{
		var result = new List<Quad>();
		result.AddRange(GroupedGlyphRects(glyphs, indexes).Runs.Select(static l => l.RectQuad()));
		return result.Freeze();
	}

	/// <summary>
	/// Like Rects, but the quads enclose only the glyph boxes and ignore cells.
	/// </summary>
	public static IReadOnlyList<Quad> Boxes(IReadOnlyList<Glyph> glyphs, HitSpan range) => Boxes(glyphs, InRange(glyphs, range));

	public static IReadOnlyList<Quad> Boxes(IReadOnlyList<Glyph> glyphs, IEnumerable<int> indexes)
	{
		var result = new List<Quad>();
		result.AddRange(GroupedGlyphRects(glyphs, indexes).Runs.Select(static l => l.BoxQuad()));
		return result.Freeze();
	}

	/// <summary>
	/// Returns an empty list when the range touches no glyph. Returns null when any glyph in the
	/// list lacks a cell, or when any run's rectangle cannot be clipped clear of neighbouring
	/// glyphs. Glyphs from first to last of the hit are never clipped against.
	/// </summary>
	public static IReadOnlyList<Quad>? GlyphRects(IReadOnlyList<Glyph> glyphs, HitSpan range)
	{
		var (runs, first, last) = GroupedGlyphRects(glyphs, InRange(glyphs, range));
		if (runs.Count == 0) { return Array.Empty<Quad>(); }

		var grid = DocumentGlyphGrids.GetValue(glyphs, static g => new DocumentGlyphGrid(g));
		// The grid indexes cells, so clipping is impossible unless every glyph has one.
		if (!grid.All) { return null; }

		var rects = runs.Select(l => l.ClippedRect(glyphs, grid, first, last)).ToList();
		if (!rects.All(static q => q.HasValue)) { return null; }

		var result = new List<Quad>();
		result.AddRange(rects.Select(static q => q!.Value));
		return result.Freeze();
	}

	/// <summary>
	/// Walks indexes in the given order, appending each glyph to the latest run when CanJoin
	/// accepts it, else starting a new run. Only the latest run is tried, so a glyph that would fit
	/// an earlier run still opens a new one. Also reports the first and last index seen, both -1
	/// when indexes is empty.
	/// </summary>
	private static (List<GlyphRunBounds> Runs, int First, int Last) GroupedGlyphRects(IReadOnlyList<Glyph> glyphs, IEnumerable<int> indexes)
	{
		var result = new List<GlyphRunBounds>();
		var firstIndex = -1;
		var lastIndex = -1;
		foreach (var index in indexes)
		{
			if (firstIndex < 0) { firstIndex = index; }
			lastIndex = index;

			if (result.Count > 0)
			{
				var last = result[^1];
				if (last.CanJoin(glyphs[index].Box))
				{
					last.Add(glyphs[index].Box, glyphs[index].Ink, index);
					continue;
				}
			}

			result.Add(new GlyphRunBounds(glyphs[index].Box, glyphs[index].Ink, index));
		}
		return (result, firstIndex, lastIndex);
	}

	public static IReadOnlyList<GlyphId>? Identity(IReadOnlyList<Glyph> glyphs, HitSpan range) => Identity(glyphs, InRange(glyphs, range));

	/// <summary>
	/// Null as soon as any glyph in the range has no id, so callers get every id or none.
	/// </summary>
	public static IReadOnlyList<GlyphId>? Identity(IReadOnlyList<Glyph> glyphs, IEnumerable<int> indexes)
	{
		var result = new List<GlyphId>();
		foreach (var index in indexes)
		{
			if (glyphs[index].Id is not GlyphId id) { return null; }
			result.Add(id);
		}
		return result;
	}

	/// <summary>
	/// Concatenates per-span rectangles in span order; one null span makes the whole result null.
	/// </summary>
	public static IReadOnlyList<Quad>? GlyphRects(IReadOnlyList<Glyph> glyphs, IReadOnlyList<HitSpan> spans)
	{
		var rectsPerSpan = spans.Select(s => GlyphRects(glyphs, s)).ToList();
		if (!rectsPerSpan.All(static r => r != null)) { return null; }

		var result = new List<Quad>();
		result.AddRange(rectsPerSpan.SelectMany(static r => r!));
		return result.Freeze();
	}

	/// <summary>
	/// Same all-or-nothing rule as the GlyphRects overload for spans.
	/// </summary>
	public static IReadOnlyList<GlyphId>? Identity(IReadOnlyList<Glyph> glyphs, IReadOnlyList<HitSpan> spans)
	{
		var idsPerSpan = spans.Select(s => Identity(glyphs, s)).ToList();
		if (!idsPerSpan.All(static i => i != null)) { return null; }

		var result = new List<GlyphId>();
		result.AddRange(idsPerSpan.SelectMany(static i => i!));
		return result.Freeze();
	}

	/// <summary>
	/// Lazily yields indexes from the first glyph whose text reaches past Start up to the last
	/// glyph starting before Start + Length; glyphs must be sorted by TextStart.
	/// </summary>
	public static IEnumerable<int> InRange(IReadOnlyList<Glyph> glyphs, HitSpan range)
	{
		var end = range.Start + range.Length;
		for (var i = FirstOverlapping(glyphs, range.Start); i < glyphs.Count && glyphs[i].TextStart < end; i++) { yield return i; }
	}

	/// <summary>
	/// Lowest confidence among the range's glyphs that carry one, falling back to the page
	/// confidence when none does or the range is empty.
	/// </summary>
	public static float? Confidence(PageText page, HitSpan range)
	{
		float? sorted = null;
		var end = range.Start + range.Length;
		for (var i = FirstOverlapping(page.Glyphs, range.Start); i < page.Glyphs.Count && page.Glyphs[i].TextStart < end; i++)
		{
			if (page.Glyphs[i].Confidence is { } value && (sorted is null || value < sorted)) { sorted = value; }
		}
		return sorted ?? page.Confidence;
	}

	/// <summary>
	/// Binary search for the first glyph whose TextStart is at least offset, then steps back over
	/// earlier glyphs whose text still covers offset. For glyphs starting at 0 (length 3), 3
	/// (length 2) and 5, offset 4 gives 2 from the search, then 1 because 3 + 2 &gt; 4, and stops
	/// since 0 + 3 is not.
	/// </summary>
	private static int FirstOverlapping(IReadOnlyList<Glyph> g, int offset)
	{
		var lo = 0; var hi = g.Count;
		while (lo < hi)
		{
			var mid = (lo + hi) / 2;
			if (g[mid].TextStart < offset) { lo = mid + 1; } else { hi = mid; }
		}
		while (lo > 0 && g[lo - 1].TextStart + g[lo - 1].TextLength > offset) { lo--; }
		return lo;
	}
	/// <summary>
	/// Accumulates one run's extent in a frame rotated to the first glyph's P0-to-P1 box edge.
	/// Rotate maps page points to (parallel, cross) and P maps them back, so every quad it returns
	/// is a rectangle aligned with that line.
	/// </summary>
	private sealed class GlyphRunBounds
	{
		/// <summary>
		/// Unit vector along the first box's P0-to-P1 edge, used as the parallel axis by Rotate.
		/// </summary>
		private readonly float perpendicularDirectionX;
		private readonly float perpendicularDirectionY;
		/// <summary>
		/// Smallest and largest cross-direction height of the boxes added so far, counting only
		/// positive heights; maxCrossWidth stays 0 if there were none.
		/// </summary>
		private float minCrossWidth = float.MaxValue;
		private float maxCrossWidth;
		/// <summary>
		/// Extents of the glyph boxes alone, read by BoxQuad and used as the starting rectangle in
		/// ClippedRect.
		/// </summary>
		private float minParallel = float.MaxValue;
		private float maxParallel = float.MinValue;
		private float minPerpendicular = float.MaxValue;
		private float maxPerpendicular = float.MinValue;
		/// <summary>
		/// Extents of boxes and cells together, read by RectQuad.
		/// </summary>
		private float boxMinCross = float.MaxValue;
		private float boxMaxCross = float.MinValue;
		private float boxMinParallel = float.MaxValue;
		private float boxMaxParallel = float.MinValue;
		/// <summary>
		/// Parallel coordinate of the latest added box's center, which CanJoin uses to reject a
		/// glyph that steps too far back along the line.
		/// </summary>
		private float crossCenter;
		/// <summary>
		/// Glyph indexes in the run, checked again for containment by ClippedRect.
		/// </summary>
		private readonly List<int> indexes = [];

		public GlyphRunBounds(Quad box, Quad? cell, int index)
		{
			var dx = box.P1.X - box.P0.X;
			var dz = box.P1.Y - box.P0.Y;
			var length = MathF.Sqrt(dx * dx + dz * dz);
			// A degenerate box gives no direction, so the run falls back to the page x axis.
			if (length > 0.0001f)
			{
				perpendicularDirectionX = dx / length;
				perpendicularDirectionY = dz / length;
			}
			else
			{
				perpendicularDirectionX = 1;
				perpendicularDirectionY = 0;
			}
			Add(box, cell, index);
		}

		/// <summary>
		/// Joins only when three tests pass. The candidate's cross center must lie in the run's
		/// cross extent, or the run's cross midpoint in the candidate's. The heights must be within
		/// a factor of two. Its parallel center must not sit behind the latest glyph's by more than
		/// the larger of the run's and the candidate's height.
		/// </summary>
		public bool CanJoin(Quad b)
		{
			var (otherPar, otherCross) = Center(b);
			var otherMinCross = float.MaxValue;
			var otherMaxCross = float.MinValue;
			foreach (var p in stackalloc[] { b.P0, b.P1, b.P2, b.P3 })
			{
				var (_, cross) = Rotate(p.X, p.Y);
				otherMinCross = Math.Min(otherMinCross, cross);
				otherMaxCross = Math.Max(otherMaxCross, cross);
			}
			var alignment = (minPerpendicular + maxPerpendicular) / 2;
			var alignmentAllows = otherCross >= minPerpendicular && otherCross <= maxPerpendicular || alignment >= otherMinCross && alignment <= otherMaxCross;
			var crossWidth = otherMaxCross - otherMinCross;
			// A zero height on either side skips this check. With run heights 10 to 12, a
			// candidate of 25 fails because 25 > 2 × 10, while 6 passes because 6 ≤ 20 and 12 ≤
			// 12.
			var parallelAllowance = crossWidth <= 0 || maxCrossWidth <= 0 || (crossWidth <= 2 * minCrossWidth && maxCrossWidth <= 2 * crossWidth);
			// With the latest center at 100 and a height of 12, a candidate centered at 90 can
			// join, but one at 20, as at the start of a wrapped line, cannot.
			var clearlySeparateLine = otherPar >= crossCenter - Math.Max(maxPerpendicular - minPerpendicular, crossWidth);
			return alignmentAllows && parallelAllowance && clearlySeparateLine;
		}

		public void Add(Quad b, Quad? cell, int index)
		{
			indexes.Add(index);

			foreach (var p in stackalloc[] { b.P0, b.P1, b.P2, b.P3 })
			{
				var (par, cross) = Rotate(p.X, p.Y);
				minParallel = Math.Min(minParallel, par);
				maxParallel = Math.Max(maxParallel, par);
				minPerpendicular = Math.Min(minPerpendicular, cross);
				maxPerpendicular = Math.Max(maxPerpendicular, cross);
			}

			// Zero-height boxes are left out so they don't pull minCrossWidth down to 0.
			var (_, _, otherMinCross, otherMaxCross) = Bounds(b);
			if (otherMaxCross > otherMinCross)
			{
				minCrossWidth = Math.Min(minCrossWidth, otherMaxCross - otherMinCross);
				maxCrossWidth = Math.Max(maxCrossWidth, otherMaxCross - otherMinCross);
			}

			// The cell, if any, widens these extents, and the running box extents are folded in
			// too, so RectQuad always contains BoxQuad.
			var (boundsMinPar, boundsMaxPar, boundsMinCross, boundsMaxCross) = Bounds(cell ?? b);
			var newMinPar = Math.Min(boxMinParallel, Math.Min(boundsMinPar, minParallel));
			var newMaxPar = Math.Max(boxMaxParallel, Math.Max(boundsMaxPar, maxParallel));
			var newMinCross = Math.Min(boxMinCross, Math.Min(boundsMinCross, minPerpendicular));
			var newMaxCross = Math.Max(boxMaxCross, Math.Max(boundsMaxCross, maxPerpendicular));
			boxMinParallel = newMinPar;
			boxMaxParallel = newMaxPar;
			boxMinCross = newMinCross;
			boxMaxCross = newMaxCross;

			var (center, _) = Center(b);
			crossCenter = center;
		}

		public Quad BoxQuad() => Axis(minParallel, maxParallel, minPerpendicular, maxPerpendicular);

		public Quad RectQuad() => Axis(boxMinParallel, boxMaxParallel, boxMinCross, boxMaxCross);

		/// <summary>
		/// Starts from the box extents and shrinks them away from other glyphs' cells found through
		/// the grid, ignoring glyphs from first to last of the whole hit. Returns null when
		/// shrinking empties the rectangle, or when it leaves the center of any run glyph's box or
		/// cell outside. Requires every glyph to have a cell.
		/// </summary>
		public Quad? ClippedRect(IReadOnlyList<Glyph> glyphs, DocumentGlyphGrid document, int firstGlyph, int lastGlyph)
		{
			var expandedMinParallel = minParallel;
			var expandedMaxParallel = maxParallel;
			var expandedMinCross = minPerpendicular;
			var expandedMaxCross = maxPerpendicular;
			var runIndexes = new List<int>(indexes);
			foreach (var index in document.IndexesIn(BoxQuad()))
			{
				if (index >= firstGlyph && index <= lastGlyph) { continue; }

				var glyph = glyphs[index].Cell!.Value;
				var (par, cross) = Center(glyph);
				// A foreign glyph centered inside the run is not clipped against; it joins the
				// containment check instead.
				if (par >= minParallel && par <= maxParallel && cross >= minPerpendicular && cross <= maxPerpendicular)
				{
					runIndexes.Add(index);
					continue;
				}

				var (glyphMinParallel, glyphMaxParallel, glyphMinCross, glyphMaxCross) = Bounds(glyph);
				// The 0.05 tolerance counts near touches as overlap, and each cut leaves the same
				// 0.05 gap.
				var overlaps = glyphMinParallel < expandedMaxParallel + 0.05f && expandedMinParallel < glyphMaxParallel + 0.05f && glyphMinCross < expandedMaxCross + 0.05f && expandedMinCross < glyphMaxCross + 0.05f;
				if (!overlaps) { continue; }

				var c = (glyphMinParallel + glyphMaxParallel) / 2;
				var r2 = (glyphMinCross + glyphMaxCross) / 2;
				// Cuts along the cross axis when the glyph's center lies outside the cross range,
				// else along the parallel axis, moving the edge nearest the glyph. With the
				// rectangle at parallel 0 to 100 and cross 0 to 10, a cell spanning parallel 95 to
				// 110 and cross 2 to 8 is centered at cross 5 (inside) and parallel 102.5 (past
				// the middle, 50), so the maximum parallel becomes 94.95.
				if (r2 < expandedMinCross || r2 > expandedMaxCross)
				{
					if (r2 < (expandedMinCross + expandedMaxCross) / 2) { expandedMinCross = glyphMaxCross + 0.05f; }
					else { expandedMaxCross = glyphMinCross - 0.05f; }
				}
				else if (c < (expandedMinParallel + expandedMaxParallel) / 2) { expandedMinParallel = glyphMaxParallel + 0.05f; }
				else { expandedMaxParallel = glyphMinParallel - 0.05f; }

				if (expandedMinParallel >= expandedMaxParallel || expandedMinCross >= expandedMaxCross) { return null; }
			}

			// A cut that went through a run glyph fails here rather than returning a rectangle
			// that cuts off part of the hit.
			foreach (var index in runIndexes)
			{
				ReadOnlySpan<Quad> quads = [glyphs[index].Box, glyphs[index].Cell!.Value];
				foreach (var p in quads)
				{
					var (par, cross) = Center(p);
					if (par < expandedMinParallel || par > expandedMaxParallel || cross < expandedMinCross || cross > expandedMaxCross) { return null; }
				}
			}

			return Axis(expandedMinParallel, expandedMaxParallel, expandedMinCross, expandedMaxCross);
		}

		private (float MinParallel, float MaxParallel, float MinPerpendicular, float MaxPerpendicular) Bounds(Quad q)
		{
			var minParallel = float.MaxValue;
			var maxParallel = float.MinValue;
			var minPerpendicular = float.MaxValue;
			var maxPerpendicular = float.MinValue;
			foreach (var p in stackalloc[] { q.P0, q.P1, q.P2, q.P3 })
			{
				var (par, cross) = Rotate(p.X, p.Y);
				minParallel = Math.Min(minParallel, par);
				maxParallel = Math.Max(maxParallel, par);
				minPerpendicular = Math.Min(minPerpendicular, cross);
				maxPerpendicular = Math.Max(maxPerpendicular, cross);
			}
			return (minParallel, maxParallel, minPerpendicular, maxPerpendicular);
		}

		private Quad Axis(float minParallel, float maxParallel, float minPerpendicular, float maxPerpendicular) =>
			new Quad(
				P(minParallel, minPerpendicular),
				P(maxParallel, minPerpendicular),
				P(maxParallel, maxPerpendicular),
				P(minParallel, maxPerpendicular));

		/// <summary>
		/// Averages the four corners, then expresses that point in the run frame as (parallel,
		/// cross).
		/// </summary>
		private (float X, float Y) Center(Quad q) => Rotate((q.P0.X + q.P1.X + q.P2.X + q.P3.X) / 4, (q.P0.Y + q.P1.Y + q.P2.Y + q.P3.Y) / 4);

		/// <summary>
		/// Projects a page point onto the parallel axis and its left normal; P is the inverse
		/// mapping.
		/// </summary>
		private (float X, float Y) Rotate(float x, float y) => (x * perpendicularDirectionX + y * perpendicularDirectionY, -x * perpendicularDirectionY + y * perpendicularDirectionX);

		private PdfPoint P(float parallel, float cross) => new(parallel * perpendicularDirectionX - cross * perpendicularDirectionY, parallel * perpendicularDirectionY + cross * perpendicularDirectionX);
	}
	/// <summary>
	/// Spatial hash of every glyph's cell over square buckets 24 units wide, so ClippedRect checks
	/// only nearby glyphs. When any glyph lacks a cell, All is false and no buckets are built.
	/// </summary>
	private sealed class DocumentGlyphGrid
	{
		private readonly Dictionary<(int X, int Y), List<int>> cells = [];
		private readonly bool all;
		public bool All => all;
		public DocumentGlyphGrid(IReadOnlyList<Glyph> glyphs)
		{
			all = glyphs.All(static g => g.Cell is not null);
			if (!All) { return; }

			for (var index = 0; index < glyphs.Count; index++)
			{
				foreach (var cell in CellsFor(glyphs[index].Cell!.Value))
				{
					if (!cells.TryGetValue(cell, out var values)) { values = cells[cell] = []; }
					values.Add(index);
				}
			}
		}

		/// <summary>
		/// Indexes from every bucket the query's bounding box touches, with duplicates removed
		/// because a cell can span several buckets. The result may include glyphs that do not
		/// actually overlap the query.
		/// </summary>
		public IEnumerable<int> IndexesIn(Quad query) => CellsFor(query).SelectMany(cell => cells.GetValueOrDefault(cell) ?? []).Distinct();

		/// <summary>
		/// Covers the quad's axis-aligned bounding box: x from 10 to 50 gives buckets 0, 1 and 2,
		/// and Floor puts negative coordinates in the right bucket.
		/// </summary>
		private static IEnumerable<(int X, int Y)> CellsFor(Quad q)
		{
			var xs = new[] { q.P0.X, q.P1.X, q.P2.X, q.P3.X };
			var ys = new[] { q.P0.Y, q.P1.Y, q.P2.Y, q.P3.Y };
			for (var x = (int)MathF.Floor(xs.Min() / 24); x <= (int)MathF.Floor(xs.Max() / 24); x++)
			{
				for (var y = (int)MathF.Floor(ys.Min() / 24); y <= (int)MathF.Floor(ys.Max() / 24); y++) { yield return (x, y); }
			}
		}
	}
}
