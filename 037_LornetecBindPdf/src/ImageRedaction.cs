using System.Runtime.CompilerServices;
using System.Buffers.Binary;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Graphics.Operations.InlineImages;
using UglyToad.PdfPig.Tokens;
using UglyToad.PdfPig.Core;
using Lornetec.PDF.Qpdf;
using SkiaSharp;
using Lornetec.Bind.Text;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Geometry;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Paints the redaction regions onto the images a page draws.
///
/// An image XObject is decoded, painted and re-encoded as a new object that
/// inherits every key of the old one but the filters and the masks, and the
/// operator that draws it is made to point at it.  The old object stays
/// untouched.  A placement that lies wholly outside the visible box is no
/// longer drawn, one that is partly outside is cut to the visible box, and
/// placements of the same object with the same geometry share one new
/// object.
///
/// Soft masks and stencil masks are painted under the same cells and cut the
/// same way as their image.  An image that cannot be decoded is replaced by
/// a solid one-pixel image.
///
/// The JBIG2 globals used by a redacted image are dropped afterwards, see
/// <see cref="DropJbig2Globals"/>.
/// </summary>
internal sealed class ImageRedaction(PageEditContext context, (double R, double G, double B) box, CancellationToken ct)
{
	/// <summary>
	/// One table per document, dropped with it, so placements are shared only within the same
	/// document. Each entry maps a fingerprint to the new stream and its crop matrix.
	/// </summary>
	private static readonly ConditionalWeakTable<QPdfDoc, Dictionary<string, (QPdfStream Stream, Affine? Matrix)>> SharedReplacements = new();
	private static readonly string[] MaskKeys = ["/SMask", "/Mask"];

	private readonly HashSet<int> _jbig2Globals = [];
	private readonly int _page = context.Redaction.Page;
	public List<RemovedItem> Removed { get; } = [];
	public int Images { get; private set; } = 0;

	private QPdfDoc Doc => context.Doc;

	public void Redact(MappedImage image, IReadOnlyList<Quad>? rects)
	{
		// Counts every image handled, including those removed or replaced whole.
		Images++;

		if (image.Inline is not null)
		{
			RedactInline(image, image.Inline, rects);
			return;
		}

		RedactXObject(image, rects);
	}

	// ------------------------------------------------------------ XObjects

	private void RedactXObject(MappedImage image, IReadOnlyList<Quad>? rects)
	{
		if (image.XObject is not { } xObject
			|| image.Frame.Ops[image.Op] is not InvokeNamedXObject invoke
			|| Doc.GetObject((int)xObject.ObjectNumber, xObject.Generation) is not QPdfStream stream)
		{
			throw new RefusedException("imageNotFound", $"op {image.Op} in {image.Frame}");
		}

		var raw = GetStream((int)xObject.ObjectNumber, xObject.Generation);
		var original = raw?.StreamDictionary is { } rawDictionary ? Expand(rawDictionary) : null;

		// Globals are recorded only when the source stream could be read, since DropJbig2Globals
		// needs them.
		if (original is not null && Jbig2GlobalsId(stream) is { } globalsId) _jbig2Globals.Add(globalsId);

		var name = $"{xObject.ObjectNumber} {xObject.Generation} R";
		var streamDict = stream.GetDict();

		// A placement whose painted cells cover everything outside the
		// visible box is cut to that box; nothing left to keep means the
		// placement is not drawn at all.
		var cut = rects is not null && original is not null ? outside(original, streamDict, image.UnitToUser, rects) : null;
		// A zero width means no pixel shows inside the visible box. The emptied operator draws
		// nothing, and no new object is made.
		if (cut is { Keep.W: 0 })
		{
			context.Edits.Writer.Replace(image.Frame, image.Op, "");
			Removed.Add(new(_page, RemovedKind.Image, $"{name}: outside the visible box, no longer drawn"));
			return;
		}

		var shared = rects is not null && original is not null
			? fingerprint(xObject, original, streamDict, image.UnitToUser, rects, cut)
			: null;
		// Looked up before decoding, so a repeated placement costs no decode or paint. It reuses
		// the first placement's matrix as well.
		if (shared is not null && Shared(Doc).TryGetValue(shared, out var done))
		{
			Removed.Add(new(_page, RemovedKind.Image, $"{name}: as another placement, its new object shared"));
			context.Edits.Writer.ReplaceXObject(image.Frame, image.Op, invoke.Name.Data, xObject, done.Stream, done.Matrix);
			return;
		}

		// A null rects means the whole image goes. It then takes the solid path below, like an
		// undecodable one.
		var samples = rects is not null && original is not null ? ImageCodec.Decode(original, raw!.Data.ToArray()) : null;

		Affine? matrix = null;

		QPdfStream replacement;

		if (samples is null)
		{
			replacement = Solid(stream.GetDict(), original is not null && ImageCodec.IsImageMask(original));
			Removed.Add(new(_page, RemovedKind.Image, rects is null
				? $"{name}: whole"
				: $"{name}: undecodable, replaced by a solid image"));
		}
		else
		{
			// DCT works in 8×8 blocks, so the painted cells of a DCT image
			// are grown to whole blocks.
			var filters = ImageCodec.FilterNames(original!);
			var gray = filters.Count > 0 && filters[^1] == "DCTDecode";

			// The cells the cut was decided with, or the cells of the whole
			// image when nothing was cut.
			var cells = cut?.Bits ?? ImageEncoder.Cells(samples.Width, samples.Height, image.UnitToUser, rects!, ct);

			int x = 0, y = 0, w = samples.Width, h = samples.Height;

			// The cells are cropped with the full width, and the matrix is taken from the full
			// size. Both must happen before the samples shrink.
			if (cut is { } keep)
			{
				(x, y, w, h) = keep.Keep;
				cells = ImageEncoder.Crop(cells, samples.Width, x, y, w, h);
				matrix = ImageEncoder.CropMatrix(samples.Width, samples.Height, x, y, w, h);
				samples = samples.Crop(x, y, w, h);
			}

			// A block of 8 grows the cells to whole 8×8 blocks on the DCT path. Every other image
			// is painted cell by cell.
			var k = Paint(original!, samples, cells, gray ? 8 : 1);

			// Only the DCT path hands the old raw data to the encoder. Other images pass an empty
			// array.
			var (data, filter) = ImageEncoder.Encode(samples, gray, gray ? raw!.Data.ToArray() : []);

			replacement = Doc.CreateStream([]);
			replacement.ReplaceRawData(data, filter);
			var dict = replacement.GetDict();

			// Every key but the filters, the masks and what describes the old data.
			foreach (var k2 in streamDict.GetKeys().Where(key => key is not ("/Length" or "/Filter" or "/DecodeParms" or "/SMaskInData" or "/SMask" or "/Mask" or "/Alternates" or "/OPI" or "/Metadata")))
			{
				dict.ReplaceKey(k2, streamDict.GetKey(k2));
			}

			if (!streamDict.HasKey("/ColorSpace") && !ImageCodec.IsImageMask(original!))
			{
				// An absent space would make the re-encoded raw image unreadable
				dict.ReplaceKey("/ColorSpace", Doc.CreateName(samples.Comps switch { 1 => "/DeviceGray", 4 => "/DeviceCMYK", _ => "/DeviceRGB" }));
			}

			// Bits, width and height come from the samples, which may have been cut or converted.
			// The copied values would no longer fit them.
			dict.ReplaceKey("/BitsPerComponent", Doc.CreateInteger(samples.Bpc));
			dict.ReplaceKey("/Width", Doc.CreateInteger(samples.Width));
			dict.ReplaceKey("/Height", Doc.CreateInteger(samples.Height));

			// When a cut was made, MasksMatch held, so the image's kept rectangle fits the masks
			// too.
			replicate(streamDict, dict, "/SMask", image.UnitToUser, rects, cut?.Keep, true);
			replicate(streamDict, dict, "/Mask", image.UnitToUser, rects, cut?.Keep, false);

			Removed.Add(new(_page, RemovedKind.Image, cut is null
				? $"{name}: {k} px painted, new object"
				: $"{name}: cut to the visible box ({samples.Width}×{samples.Height}), {k} px painted, new object"));

			// Stored only once the new object exists. Later placements with the same key reuse it
			// as it is.
			if (shared is not null) Shared(Doc)[shared] = (replacement, matrix);
		}

		context.Edits.Writer.ReplaceXObject(image.Frame, image.Op, invoke.Name.Data, xObject, replacement, matrix);
	}

	private static Dictionary<string, (QPdfStream Stream, Affine? Matrix)> Shared(QPdfDoc doc) => SharedReplacements.GetValue(doc, _ => new());

	/// <summary>
	/// Key of one placement's result: the object, the cut and the painted
	/// cells.  Another placement of the same object with the same key can
	/// share the new object without decoding or painting anything.
	/// </summary>
	private string? fingerprint(IndirectReference xObject, DictionaryToken dict, QPdfDict streamDict, Affine unitToUser, IReadOnlyList<Quad> rects, (bool[] Bits, (int X, int Y, int W, int H) Keep)? cut)
	{
		if (ImageCodec.Int(dict, ImageCodec.WidthKeys) is not { } w
			|| ImageCodec.Int(dict, ImageCodec.HeightKeys) is not { } h
			|| w <= 0 || h <= 0
			|| !MasksMatch(streamDict, w, h))
		{
			return null;
		}

		var cells = cut?.Bits ?? ImageEncoder.Cells(w, h, unitToUser, rects, ct);

		// The key joins object number and generation, the kept rectangle (empty when nothing was
		// cut) and a SHA-256 of the cells, one byte per bool. An example is "12 0|(0, 0, 40,
		// 30)|9F…". Two placements whose geometry paints the same cells get the same key.
		return $"{xObject.ObjectNumber} {xObject.Generation}|{cut?.Keep}|{Convert.ToHexString(SHA256.HashData(MemoryMarshal.AsBytes(cells.AsSpan())))}";
	}

	/// <summary>
	/// The part of the image's pixel array that shows inside the page's
	/// visible box, together with the painted cells of the whole array.
	/// Applies only when content outside the crop box is to be cleaned, and
	/// only when every pixel outside the kept part is painted anyway.
	/// Every other case returns null.
	/// </summary>
	private (bool[] Bits, (int X, int Y, int W, int H) Keep)? outside(DictionaryToken dict, QPdfDict streamDict, Affine unitToUser, IReadOnlyList<Quad> rects)
	{
		if (!context.Plan.Cleaning.OutsideCropBox
			|| ImageCodec.Int(dict, ImageCodec.WidthKeys) is not { } w
			|| ImageCodec.Int(dict, ImageCodec.HeightKeys) is not { } h
			|| w <= 0 || h <= 0
			|| !MasksMatch(streamDict, w, h))
		{
			return null;
		}

		var visible = context.Page.VisibleBox;
		(int X, int Y, int W, int H) keep = ImageEncoder.Bounding(w, h, unitToUser, Quad.FromRect((float)visible.MinX, (float)visible.MinY, (float)(visible.MaxX - visible.MinX), (float)(visible.MaxY - visible.MinY)));
		// The whole array is visible, so there is nothing to cut.
		if (keep == (X: 0, Y: 0, W: w, H: h)) return null; // inside the box - nothing to decide
		var cells = ImageEncoder.Cells(w, h, unitToUser, rects, ct);

		for (var row = 0; row < h; row++)
		{
			ct.ThrowIfCancellationRequested();

			var span = cells.AsSpan(row * w, w);

			// Rows above or below the kept band must be painted throughout. Inside the band, only
			// the columns left and right of it must be. One unpainted cell outside the kept part
			// means no cut.
			if (row < keep.Y || row >= keep.Y + keep.H ? span.Contains(false) : span[..keep.X].Contains(false) || span[(keep.X + keep.W)..].Contains(false))
			{
				return null;
			}
		}

		return (cells, keep);
	}

	/// <summary>
	/// Whether every mask stream of the image has the image's own size, so
	/// that the cells of the image apply to the masks as well.
	/// </summary>
	private static bool MasksMatch(QPdfDict dict, int w, int h) => MaskKeys.All(k =>
		dict.GetValueOrDefault<QPdfObject>(k) is not QPdfStream p
		|| p.GetDict().GetValueOrDefault<QPdfObject>("/Width")?.ReadNumber() == w
		&& p.GetDict().GetValueOrDefault<QPdfObject>("/Height")?.ReadNumber() == h);

	/// <summary>
	/// Copies /SMask or /Mask into the new image.  A mask stream is decoded,
	/// painted under the same cells, cut the same way and re-encoded as a
	/// new object; any other value is copied as it is.  A mask that cannot
	/// be decoded is left out.
	/// </summary>
	private void replicate(QPdfDict original, QPdfDict dict, string key, Affine unitToUser, IReadOnlyList<Quad>? rects, (int X, int Y, int W, int H)? cut, bool soft)
	{
		if (!original.TryGetValue(key, out var option) || option is QPdfNull) return;

		if (option is not QPdfStream mask)
		{
			// A value that is not a stream, such as a colour-key array under /Mask, does not
			// depend on the pixels.
			dict.ReplaceKey(key, option);
			return;
		}

		var old = mask.GetId();
		var source = GetStream(old.Id, old.Generation);
		var decoded = source?.StreamDictionary is { } maskDictionary ? Expand(maskDictionary) : null;
		var raster = decoded is null ? null : ImageCodec.Decode(decoded, source!.Data.ToArray());

		// An undecodable mask is left out, so the new image is drawn without it.
		if (raster is null) return;

		// For a stencil mask, the value is the unpainted one under /SMask and its complement under
		// /Mask.
		var opaque = !ImageCodec.IsImageMask(decoded!)
			? ImageCodec.FillValues(decoded!, raster, (1, 1, 1))
			: [soft ? ImageCodec.UnpaintedMaskValue(decoded!) : 1 - ImageCodec.UnpaintedMaskValue(decoded!)];
		// Cells are taken at the mask's own size. When there is a cut, that size equals the
		// image's.
		var cells = ImageEncoder.Cells(raster.Width, raster.Height, unitToUser, rects!, ct);

		if (cut is { } keep)
		{
			cells = ImageEncoder.Crop(cells, raster.Width, keep.X, keep.Y, keep.W, keep.H);
			raster = raster.Crop(keep.X, keep.Y, keep.W, keep.H);
		}

		raster.Paint(cells, opaque, ct);

		var fresh = Doc.CreateStream([]);
		// Always re-encoded with Flate, whatever the mask's filters were.
		fresh.ReplaceRawData(PdfFilters.Encode(raster.Data, ["/FlateDecode"]), "/FlateDecode");

		// The source dictionary's keys wholesale, stream-level ones aside.
		var mdict = mask.GetDict();
		foreach (var k in mdict.GetKeys().Where(k => k is not ("/Length" or "/Filter" or "/DecodeParms")))
		{
			fresh.GetDict().ReplaceKey(k, mdict.GetKey(k));
		}

		fresh.GetDict().ReplaceKey("/BitsPerComponent", Doc.CreateInteger(raster.Bpc));
		fresh.GetDict().ReplaceKey("/Width", Doc.CreateInteger(raster.Width));
		fresh.GetDict().ReplaceKey("/Height", Doc.CreateInteger(raster.Height));

		dict.ReplaceKey(key, fresh);
	}

	private int Paint(DictionaryToken dict, ImageSamples samples, bool[] cells, int block)
	{
		// A stencil image is painted with its unpainted value. Any other image gets the box colour
		// expressed in its own colour space.
		var fill = ImageCodec.IsImageMask(dict) ? [ImageCodec.UnpaintedMaskValue(dict)] : ImageCodec.FillValues(dict, samples, box);
		return samples.Paint(ImageEncoder.GrowToBlocks(cells, samples.Width, samples.Height, block, ct), fill, ct);
	}

	/// <summary>
	/// The object number of the /JBIG2Globals stream named in the stream's
	/// /DecodeParms, a dictionary or an array of them.
	/// </summary>
	private static int? Jbig2GlobalsId(QPdfStream stream)
	{
		// /DecodeParms holds one dictionary or an array with one entry per filter. Anything else
		// counts as none.
		List<QPdfDict> parms = stream.GetDict().GetValueOrDefault<QPdfObject>("/DecodeParms") switch
		{
			QPdfDict dictionary => [dictionary],
			QPdfArray array => array.Items.OfType<QPdfDict>().ToList(),
			_ => [],
		};

		// Only the first /JBIG2Globals found is returned.
		return parms.Select(d => d.GetValueOrDefault<QPdfStream>("/JBIG2Globals")).FirstOrDefault(g => g is not null)?.GetId().Id;
	}

	/// <summary>
	/// The stream object of the source document, or null where it is not a
	/// stream or cannot be read.
	/// </summary>
	private StreamToken? GetStream(int number, int generation)
	{
		try
		{
			// A reference that cannot be read counts as absent. Only OutOfMemoryException escapes.
			return context.Source.Structure.GetObject(new IndirectReference(number, generation)).Data as StreamToken;
		}
		catch (Exception error) when (error is not OutOfMemoryException)
		{
			return null;
		}
	}

	private DictionaryToken Expand(DictionaryToken dict) => (DictionaryToken)ResolveToken(dict, 0, false);

	private IToken ResolveToken(IToken token, int depth, bool globals) => Resolve(context.Source, token, depth, globals);

	/// <summary>
	/// Rewrites the <c>BI … ID … EI</c> span of an inline image with the
	/// painted image, or a solid one where it cannot be decoded.
	/// </summary>
	private void RedactInline(MappedImage image, InlineImage inline, IReadOnlyList<Quad>? rects)
	{
		var frame = image.Frame;
		var op = image.Op;

		// BI and ID must sit in the two ops just before EI, so the index must be at least 2.
		if (op < 2
			|| frame.Ops[op - 2] is not BeginInlineImage
			|| frame.Ops[op - 1] is not BeginInlineImageData)
		{
			throw new RefusedException("inlineImageOps", $"BI ID EI expected before op {op}");
		}

		var dict = InlineImages.Expanded(inline.ImageDictionary, image.InlineColorSpace is { } colorSpace ? ResolveToken(colorSpace, 0, false) : null);
		var samples = rects is null ? null : ImageCodec.Decode(dict, inline.RawMemory.ToArray());

		string replacement;
		if (samples is null)
		{
			replacement = InlineImages.Solid(ImageCodec.IsImageMask(dict), box);
			Removed.Add(new(_page, RemovedKind.Image, rects is null
				? "inline image: whole"
				: "inline image: undecodable, replaced by a solid image"));
		}
		else
		{
			var k = Paint(dict, samples, ImageEncoder.Cells(samples.Width, samples.Height, image.UnitToUser, rects, ct), 1);
			replacement = InlineImages.Rewrite(inline.ImageDictionary, samples);
			Removed.Add(new(_page, RemovedKind.Image, $"inline image: {k} px painted"));
		}

		// The replacement takes the place of BI; ID and EI are cleared.
		var writer = context.Edits.Writer;

		// BI's slot carries the whole rewritten inline image. Emptying ID and EI keeps the span
		// from being drawn twice.
		writer.Replace(frame, op - 2, replacement);
		writer.Replace(frame, op - 1, "");
		writer.Replace(frame, op, "");
	}

	private QPdfStream Solid(QPdfDict original, bool mask)
	{
		var stream = Doc.CreateStream([]);

		// A 1×1 image. A stencil gets one byte whose top bit is the single 1-bit sample. Otherwise
		// the box colour is written as 8-bit RGB, e.g. R 0.5 → 127.5 → 128.
		var command = mask
			? new byte[] { 0x80 }
			: new[] { (byte)Math.Round(box.R * 255), (byte)Math.Round(box.G * 255), (byte)Math.Round(box.B * 255) };

		stream.ReplaceRawData(PdfFilters.Encode(command, ["/FlateDecode"]), "/FlateDecode");

		var dict = stream.GetDict();
		dict.ReplaceKey("/Type", Doc.CreateName("/XObject"));
		dict.ReplaceKey("/Subtype", Doc.CreateName("/Image"));
		dict.ReplaceKey("/Width", Doc.CreateInteger(1));
		dict.ReplaceKey("/Height", Doc.CreateInteger(1));

		if (mask && original is not null)
		{
			dict.ReplaceKey("/ImageMask", original.GetKey("/ImageMask"));
		}
		else
		{
			dict.ReplaceKey("/ColorSpace", Doc.CreateName("/DeviceRGB"));
			dict.ReplaceKey("/BitsPerComponent", Doc.CreateInteger(8));
		}

		return stream;
	}

	// ------------------------------------------------------- stream surgery

	/// <summary>
	/// Drops the JBIG2 globals the redacted images used: every image in the
	/// document that refers to them is re-encoded without them, or replaced
	/// by a solid image where it cannot be decoded.
	/// </summary>
	public void DropJbig2Globals()
	{
		// No redacted image used globals, so nothing is touched.
		if (_jbig2Globals.Count == 0) return;

		var globals = 0;

		// Walked over the full reference table rather than the loaded
		// objects: an unchanged image may not be in the document yet.
		foreach (var key in context.Source.Structure.CrossReferenceTable.ObjectOffsets.Keys)
		{
			// Every object in the reference table is visited. Non-streams and streams tied to
			// other globals are skipped.
			if (Doc.GetObject((int)key.ObjectNumber, key.Generation) is not QPdfStream xObject) continue;

			if (Jbig2GlobalsId(xObject) is not { } id || !_jbig2Globals.Contains(id)) continue;

			// Expand inlines the globals' decoded data, so the image decodes without the shared
			// stream.
			if (GetStream((int)key.ObjectNumber, key.Generation) is { StreamDictionary: { } dictionary } raw
				&& ImageCodec.Decode(Expand(dictionary), raw.Data.ToArray()) is { } original)
			{
				xObject.ReplaceRawData(PdfFilters.Encode(original.Data, ["/FlateDecode"]), "/FlateDecode");
				// Counts re-encoded images only. Solid replacements are reported one by one below.
				globals++;
				continue;
			}

			xObject.ReplaceRawData(PdfFilters.Encode([0], ["/FlateDecode"]), "/FlateDecode");
			xObject.GetDict().ReplaceKey("/Width", Doc.CreateInteger(1));
			xObject.GetDict().ReplaceKey("/Height", Doc.CreateInteger(1));

			Removed.Add(new(_page, RemovedKind.Image, $"{key.ObjectNumber} {key.Generation} R: shares dropped JBIG2 globals, undecodable, replaced by a solid image"));
		}

		Removed.Add(new(_page, RemovedKind.Image, $"JBIG2 globals {string.Join(", ", _jbig2Globals.Select(g => $"{g} 0 R"))} dropped; {globals} sharing image(s) re-encoded"));
	}

	// -------------------------------------------------------- resolution

	/// <summary>
	/// Resolves indirect references in a token, up to a depth of 8.  A
	/// /JBIG2Globals stream is replaced by its decoded data.
	/// </summary>
	internal static IToken Resolve(PdfDocument source, IToken token, int depth, bool globals)
	{
		// The depth cap stops reference cycles. Deeper tokens come back unresolved.
		if (depth > 8) return token;

		switch (token)
		{
			case IndirectReferenceToken reference:
				try
				{
					return Resolve(source, source.Structure.GetObject(reference.Data).Data, depth + 1, globals);
				}
				catch (Exception error) when (error is not OutOfMemoryException) // sweeper-allow-ambiguous-catch-all: PdfPig forgives damage by returning null, throwing or stopping mid-parse; both callers read an unresolvable reference as absent
				{
					return NullToken.Instance;
				}
			case ArrayToken array:
				// Array items never carry the globals flag.
				return new ArrayToken(array.Data.Select(t => Resolve(source, t, depth + 1, false)).ToList());
			case DictionaryToken dictionary:
				// Only the value under JBIG2Globals carries the flag. Through references it
				// reaches the stream itself.
				return new DictionaryToken(dictionary.Data.ToDictionary(kv => NameToken.Create(kv.Key), kv => Resolve(source, kv.Value, depth + 1, kv.Key == "JBIG2Globals")));
			case StreamToken stream:
				// A globals stream becomes its decoded bytes under an empty dictionary, or empty
				// bytes when decoding fails. Other streams are returned unchanged.
				return globals
					? new StreamToken(new DictionaryToken(new Dictionary<NameToken, IToken>()), ImageCodec.DecodeStream(stream) ?? [])
					: token;
		}

		return token;
	}
}
