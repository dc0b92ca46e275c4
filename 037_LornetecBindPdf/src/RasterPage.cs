/*
 * Flattens a page into one image of its redacted rendering. Plan renders the redacted PDF bytes
 * through Pdfium, blacks out the pixels inside the redaction areas, and returns RGB bytes plus the
 * matrix that places them on the page. Replace stores these as an image XObject that becomes the
 * only thing the page draws. PigSpace maps PdfPig page boxes and rotation into user space.
 */
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Clipper2Lib;

namespace Lornetec.Bind.Pdf {

internal static class PigSpace {
	public static Affine ToUser(Page page) {
		var a = page.MediaBox.Bounds;
		var ab = page.CropBox.Bounds;
		// The visible box is the overlap of MediaBox and CropBox; when the two share no area, the
		// CropBox alone is used.
		var b = Intersect(a, ab) ?? ab;
		return ToUser(b.Left, b.Bottom, b.Right, b.Top, page.Rotation.Value);
	}

	/// <summary>
	/// The rotation is first normalized to 0..359, so -90 selects the 270 case; any angle that is
	/// not a multiple of 90 gets the unrotated matrix.
	/// </summary>
	public static Affine ToUser(double left, double bottom, double right, double top, int rotate) =>
		(((rotate % 360) + 360) % 360) switch {
			90 => new(0, 1, -1, 0, right, bottom),
			180 => new(-1, 0, 0, -1, right, top),
			270 => new(0, -1, 1, 0, left, top),
			_ => new(1, 0, 0, 1, left, bottom),
		};

	private static UglyToad.PdfPig.Core.PdfRectangle? Intersect(UglyToad.PdfPig.Core.PdfRectangle a,
		UglyToad.PdfPig.Core.PdfRectangle b) {
		var left = Math.Max(a.Left, b.Left);
		var bottom = Math.Max(a.Bottom, b.Bottom);
		var right = Math.Min(a.Right, b.Right);
		var top = Math.Min(a.Top, b.Top);
		if (!(right > left) || !(top > bottom))
			return null;
		return new UglyToad.PdfPig.Core.PdfRectangle(left, bottom, right, top);
	}

	public static IEnumerable<PointD> Corners(UglyToad.PdfPig.Core.PdfRectangle r, Affine toUser) =>
		new[] { r.BottomLeft, r.BottomRight, r.TopLeft, r.TopRight }.Select(p => {
			var (x, y) = toUser.Apply(p.X, p.Y); return new PointD(x, y);
		});
}
internal static class RasterPage {
	public static PageOutcome Replace(PageEditContext context, List<RemovedItem> removed, byte[] redacted, IReadOnlyList<Quad> areas, int dpi, CancellationToken ct) {
		var i = context.Redaction.Page;
		var (w, h, bgr, placement) = Plan(redacted, i, dpi, areas, ct);
		// When the blank check reports Unsafe, this method leaves the page's resources and
		// contents untouched.
		if (WholePage.Blank(context, removed) is PageOutcome.Unsafe u)
			return u;
		var doc = context.Doc;
		var box = doc.CreateStream([]);
		box.ReplaceRawData(PdfFilters.Encode(bgr, ["/FlateDecode"]), "/FlateDecode");
		var dict = box.GetDict();
		dict.ReplaceKey("/Type", doc.CreateName("/XObject"));
		dict.ReplaceKey("/Subtype", doc.CreateName("/Image"));
		dict.ReplaceKey("/Width", doc.CreateInteger(w));
		dict.ReplaceKey("/Height", doc.CreateInteger(h));
		dict.ReplaceKey("/ColorSpace", doc.CreateName("/DeviceRGB"));
		dict.ReplaceKey("/BitsPerComponent", doc.CreateInteger(8));
		var xobjects = doc.CreateDict();
		xobjects.ReplaceKey("/Im0", box);
		var resources = doc.CreateDict();
		resources.ReplaceKey("/XObject", xobjects);
		// Only /Im0 remains in the page's resources, so the fonts and images the page used before
		// are no longer referenced by it.
		context.Page.GetHandle().ReplaceKey("/Resources", resources);
		var m = placement;
		context.Page.SetContents(doc.CreateStream(System.Text.Encoding.ASCII.GetBytes(
			$"q {Fp(m.A)} {Fp(m.B)} {Fp(m.C)} {Fp(m.D)} {Fp(m.E)} {Fp(m.F)} cm /Im0 Do Q")));
		removed.Add(new(i, RemovedKind.Image, $"page rendered at {dpi} dpi"));
		return new PageOutcome.Rewritten(i, new(0, 1, 0, 0));
	}

	static (int, int, byte[], Affine) Plan(byte[] redacted, int index, int dpi, IReadOnlyList<Quad> areas, CancellationToken ct) {
		using var file = Verify.PdfiumFile.Open(redacted, "redacted");
		using var page = file.Page(index);
		var raster = page.Render(page.RasterScale(dpi), false);
		var (w, h) = (raster.Width, raster.Height);
		// The raster points (0,h), (w,h) and (0,0) become the origin and the two edge vectors of
		// raster2user, so the unit square corners (0,0), (1,0) and (0,1) land on them.
		var (ux, uy) = page.ToUser(raster, 0, h);
		var (rx, ry) = page.ToUser(raster, w, h);
		var (dx, dy) = page.ToUser(raster, 0, 0);
		var raster2user = new Affine(rx - ux, ry - uy, dx - ux, dy - uy, ux, uy);
		// Insets the unit square by a hundredth of a pixel on each side; for w = 1000, x runs from
		// 0.00001 to 0.99999.
		var toRaster = new Affine(1 - .02 / w, 0, 0, 1 - .02 / h, .01 / w, .01 / h);
		var a = toRaster.Then(raster2user);
		var thickened = Verify.VerifyGeometry.Deflate(raster2user.UnitSquare(), .02f);
		var cells = ImageEncoder.Cells(w, h, a, areas.Where(a => a.Overlaps(thickened))
			.Select(a => Verify.VerifyGeometry.Deflate(a, -.01f)), ct);
		var rgb = new byte[w * h * 3];
		var k = 0u;
		// Pixels are in row-major order; covered pixels get the bytes of k, which are all zero, so
		// they come out black.
		for (var p = 0; p < w * h; p++)
			if (cells[p])
				(rgb[p * 3], rgb[p * 3 + 1], rgb[p * 3 + 2]) = ((byte)(k >> 16), (byte)(k >> 8), (byte)k);
			else
				(rgb[p * 3], rgb[p * 3 + 1], rgb[p * 3 + 2]) = (raster.Bgra[p * 4 + 2], raster.Bgra[p * 4 + 1],
					raster.Bgra[p * 4]);
		return (w, h, rgb, a);
	}

	/// <summary>
	/// Invariant culture and at most six decimals keep the operands valid PDF numbers: 0.5 gives
	/// "0.5", 612.0 gives "612" and 1e-7 gives "0".
	/// </summary>
	private static string Fp(double x) => x.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);
}
}
