using System;
using System.Collections.Generic;

using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Painted-content bounding boxes for a page of the input, in user space (what
/// /ConversionOverlapCheck compares framing boxes against).
/// </summary>
/// <remarks>
/// Text glyphs, images, and filled or stroked paths that aren't a near-page-size backdrop
/// (a fill covering the page would otherwise frame everything) and aren't clip
/// scaffolding (those are invisible paths). Stroke ink is inflated by half the line width;
/// unknown is absent — this is a lint, it degrades to "no conflicts found" rather than
/// guessing. Paths without a bounding rectangle are skipped.
/// </remarks>
internal sealed class ContentExtents : IDisposable
{
	private readonly Dictionary<string, PdfDocument> documents = [];
	private readonly Dictionary<(string, int), IReadOnlyList<Extent>> cache = [];

	/// <summary>
	/// One input page's painted extents (lazily opened; closed with the instance).
	/// </summary>
	public IReadOnlyList<Extent> Of(string path, int page)
	{
		// Results are cached per path and page, and repeat calls return the same list.
		if (cache.TryGetValue((path, page), out var hit)) return hit;
		if (!documents.TryGetValue(path, out var doc))
			documents[path] = doc = PdfDocument.Open(path);
		return cache[(path, page)] = PaintedExtents(doc.GetPage(page));
	}

	/// <summary>One page of an open document (the per-file fallback's).</summary>
	public static IReadOnlyList<Extent> Of(PdfDocument doc, int page)
	{
		// This overload neither caches nor disposes; the caller owns the document.
		return PaintedExtents(doc.GetPage(page));
	}

	private static List<Extent> PaintedExtents(UglyToad.PdfPig.Content.Page page)
	{
		List<Extent> extents = [];
		var pageArea = page.Width * page.Height;
		foreach (var l in page.Letters)
			if (!string.IsNullOrWhiteSpace(l.Value))
				extents.Add(Extent.Of(l.BoundingBox));
		foreach (var i in page.GetImages())
			extents.Add(Extent.Of(i.BoundingBox));
		foreach (var path in page.Paths)
		{
			if (path.IsClipping || !(path.IsFilled || path.IsStroked)) continue;
			if (path.GetBoundingRectangle() is not { } r) continue;
			var e = Extent.Of(r);
			// A stroke is centred on the path, so ink reaches half the line width beyond the
			// geometry on each side.
			var inflated = e.Inflate(path.IsStroked ? path.LineWidth / 2 : 0);
			// Only unstroked fills are tested as backdrops, against 80% of the page area. Stroked
			// paths are kept at any size.
			if (!path.IsStroked && inflated.Width * inflated.Height >= 0.8 * pageArea) continue;
			extents.Add(inflated);
		}
		return extents;
	}

	/// <summary>Disposes every opened document.</summary>
	public void Dispose()
	{
		foreach (PdfDocument d in documents.Values) d.Dispose();
		documents.Clear();
	}
}
