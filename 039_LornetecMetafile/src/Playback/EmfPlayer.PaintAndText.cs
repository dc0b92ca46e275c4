/*
 * Decides whether a WMF document can be played, and sets up the drawing state used while playing
 * records. It turns the device context's pen, brush and ROP2 mode into Skia paints and shaders,
 * and builds cached 8×8 hatch tiles. It plays EMF records one at a time inside a clipped canvas
 * section that EndSection or InterleavedResult closes. It also lays text out into glyph, face and
 * position arrays, which BuildAndDrawTextBlob then turns into one positioned run per typeface.
 * Typefaces, per-typeface glyph fonts and hatch images are cached in fields, and created Skia
 * objects go into _disposables.
 */
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;
using Lornetec.Metafile.Wmf;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

internal sealed partial class EmfPlayer : IDisposable
{
	/// <summary>
	/// Returns null when the document can be played, WmfNoFrame when WmfFrame.Of finds no frame,
	/// and otherwise "wmf-unsupported:" followed by the rejected record type names. For example, a
	/// FloodFill record plus two CreatePatternBrush records give two names, sorted and joined by
	/// one comma.
	/// </summary>
	internal static string? WmfCannotPlayReason(MetafileDocument doc)
	{
		if (WmfFrame.Of(doc) is null) return WmfNoFrame;

		// The set is created only when the first rejected record appears, so a fully supported
		// file allocates nothing. It drops repeated names and sorts them ordinally, so the reason
		// does not depend on record order.
		SortedSet<string>? rejected = null;
		ReadOnlySpan<byte> data = doc.Data.Span;
		foreach (MetafileRecord rec in doc.Records)
		{
			if (rec.Family != RecordFamily.Wmf || !rec.IsValid) continue;
			// BitBlt and StretchBlt are rejected only when HasBitmap accepts their type and
			// length. DibCreatePatternBrush is rejected only when the 16-bit value at byte 6 of
			// its slice equals the Pattern brush style. The other five listed types are always
			// rejected.
			string? name = (WmfRecordType)(ushort)rec.Type switch
			{
				WmfRecordType.BitBlt or WmfRecordType.StretchBlt
					when WmfDibRecord.HasBitmap((ushort)rec.Type, rec.Length) =>
					WmfRecordTypes.Name((ushort)rec.Type),
				WmfRecordType.DibCreatePatternBrush
					when Le.U16(rec.Slice(data), 6) == (uint)WmfBrushStyle.Pattern =>
					"DIBCREATEPATTERNBRUSH(BS_PATTERN)",
				WmfRecordType.CreatePatternBrush
					or WmfRecordType.InvertRegion or WmfRecordType.FloodFill
					or WmfRecordType.FrameRegion or WmfRecordType.ExtFloodFill => WmfRecordTypes.Name((ushort)rec.Type),
				_ => null,
			};
			if (name is not null) (rejected ??= new SortedSet<string>(StringComparer.Ordinal)).Add(name);
		}
		return rejected is null ? null : "wmf-unsupported:" + string.Join(",", rejected);
	}

	/// <summary>
	/// The frame's window origin and extent map anisotropically onto a viewport that starts at
	/// (0,0) and spans DevicePx.
	/// </summary>
	private void SetWmfMapping(WmfFrame f)
	{
		_dc.MapMode = MapMode.Anisotropic;
		_dc.WindowOrg = new SKPoint(f.OrgX, f.OrgY);
		_dc.WindowExt = new SKSize(f.ExtX, f.ExtY);
		_dc.ViewportOrg = default;
		_dc.ViewportExt = f.DevicePx;
		_wmfFinalBegun = true;
	}

	/// <summary>
	/// Entries are 16 bytes wide, with X at offset 0 and Y at offset 4. For example, i = 2 reads
	/// bytes 32 and 36.
	/// </summary>
	private static SKPoint ReadPoint(ReadOnlySpan<byte> a, int i) =>
		new(Le.I32(a, i * 16), Le.I32(a, i * 16 + 4));

	/// <summary>
	/// Each channel is a 16-bit value at offset 8, 10 or 12 of the entry, and only its high byte is
	/// kept, so 0xFF80 becomes 0xFF.
	/// </summary>
	private SKColor ReadColor(ReadOnlySpan<byte> a, int i) =>
		AdaptColor(new SKColor((byte)(Le.U16(a, i * 16 + 8) >> 8), (byte)(Le.U16(a, i * 16 + 10) >> 8),
			(byte)(Le.U16(a, i * 16 + 12) >> 8)));

	/// <summary>
	/// When filling, DiscardPath runs first and the shape is added with Extend. Otherwise the shape
	/// is appended as separate contours. In both cases the outline flag follows stroke and the
	/// closed flag is cleared.
	/// </summary>
	private void AddOrFillPath(SKPath p, bool fill, bool stroke)
	{
		var m = CT();
		if (fill)
		{
			DiscardPath();
			_pathAcc.AddPath(p, ref m, SKPathAddMode.Extend);
		}
		else
		{
			_pathAcc.AddPath(p, ref m, SKPathAddMode.Append);
		}
		_pathOutline = stroke;
		_pathClosed = false;
	}

	/// <summary>
	/// When BeginShapeLayer returns true, stroking takes priority whenever there is a non-null pen
	/// and the mode is not Nop. A null pen falls through to the fill branch. If FillBrushMask
	/// returns false, the direct drawing below still runs.
	/// </summary>
	private void PaintShape(SKPath shape, bool fill, bool stroke)
	{
		if (BeginShapeLayer())
		{
			if (stroke && !_dc.Pen.IsNull && _dc.Rop2 != Emf.Rop2.Nop)
			{
				StrokeNow();
				return;
			}
			else
			{
				if (!fill || _dc.Brush.IsNull || _dc.Rop2 == Emf.Rop2.Nop)
					return;
				var p = CropPath(new SKPath(shape));
				p.FillType = FillType();
				TransformPath(p, CT());
				if (FillBrushMask(p, _dc.Brush))
					return;
			}
		}

		// In the direct route, Nop draws nothing once StartShapeDraw has run. The fill is drawn
		// before the stroke so the outline lies on top.
		StartShapeDraw();
		if (_dc.Rop2 == Emf.Rop2.Nop) return;

		ApplyNotRop2();

		if (fill && !_dc.Brush.IsNull)
		{
			shape.FillType = FillType();
			SetCanvasMatrix(DeviceMatrix());
			ApplyBrush(CT());
			_canvas.DrawPath(shape, _paint);
		}

		if (stroke && !_dc.Pen.IsNull)
			StrokeSolidPath(shape);
	}

	/// <summary>
	/// Sets up the shared _textPaint as a stroke paint. The pixel output reports whether a fixed
	/// pixel width or a dash effect was applied. A pen counts as a hairline when it is cosmetic, or
	/// when the document is WMF and its width times the transform scale is under 1; for example,
	/// width 3 at scale 0.25 gives 0.75.
	/// </summary>
	private void ApplyPen(out bool pixel, bool forText = false)
	{
		GdiPen p = _dc.Pen;
		SKPaint s = _textPaint;
		s.Reset();
		s.Style = SKPaintStyle.Stroke;
		s.IsAntialias = true;
		s.Color = OpaqueColor(p.Color);
		s.BlendMode = MapBlendMode();
		ApplyRop2Alpha(s);
		pixel = false;

		bool hairline = p.Cosmetic;
		if (!hairline && _document.IsWmf)
		{
			SKMatrix m = CT();
			// The square root of the absolute determinant is the area scale factor. For example,
			// ScaleX 2 and ScaleY 0.5 with no skew give 1.
			float scale = MathF.Sqrt(MathF.Abs(m.ScaleX * m.ScaleY - m.SkewX * m.SkewY));
			hairline = p.Width * scale < 1f;
		}

		if (hairline)
		{
			// Cosmetic pens outside text get _hairlinePx with round ends. Every other hairline
			// uses stroke width 0, which Skia draws one pixel wide whatever the matrix.
			if (p.Cosmetic && !forText)
			{
				s.StrokeWidth = _hairlinePx;
				s.StrokeCap = SKStrokeCap.Round;
				s.StrokeJoin = SKStrokeJoin.Round;
				pixel = true;
			}
			else
			{
				s.StrokeWidth = 0f;
			}

			// Hairline dash lengths are fixed because the pen width gives them no scale. A
			// non-empty user style is used as it is.
			float[]? pattern = p.LineStyle switch
			{
				PenStyle.Dash => new float[] { 18, 6 },
				PenStyle.Dot => new float[] { 3, 3 },
				PenStyle.DashDot => new float[] { 9, 6, 3, 6 },
				PenStyle.DashDotDot => new float[] { 9, 3, 3, 3, 3, 3 },
				PenStyle.Alternate => new float[] { 1, 1 },
				PenStyle.UserStyle when p.UserStyle is { Length: > 0 } user => user,
				_ => null,
			};

			// A pattern is applied only when at least one interval is positive.
			if (pattern is not null && pattern.Any(d => d > 0))
			{
				s.PathEffect = SKPathEffect.CreateDash(pattern, 0);
				pixel = true;
			}

			return;
		}

		float width = p.Width;
		s.StrokeWidth = width;
		s.StrokeCap = p.EndCap switch
		{
			PenStyle.Flat => SKStrokeCap.Butt,
			PenStyle.Square => SKStrokeCap.Square,
			_ => SKStrokeCap.Round,
		};
		s.StrokeJoin = p.Join switch
		{
			PenStyle.Bevel => SKStrokeJoin.Bevel,
			PenStyle.Miter => SKStrokeJoin.Miter,
			_ => SKStrokeJoin.Round,
		};
		// The miter limit is kept at 1 or above.
		s.StrokeMiter = Math.Max(1f, _dc.MiterLimit);

		// Geometric dash lengths scale with the pen width. For example, Dash at width 2 gives {6,
		// 2}.
		float[]? signal = p.LineStyle switch
		{
			PenStyle.Dash => new float[] { 3 * width, width },
			PenStyle.Dot => new float[] { width, width },
			PenStyle.DashDot => new float[] { 3 * width, width, width, width },
			PenStyle.DashDotDot => new float[] { 3 * width, width, width, width, width, width },
			PenStyle.UserStyle when p.UserStyle is { Length: > 0 } sig => sig,
			_ => null,
		};
		if (signal is not null && signal.Any(d => d > 0))
			s.PathEffect = SKPathEffect.CreateDash(signal, 0);
	}

	private void ApplyBrush(SKMatrix ctm, bool canOpaque = true)
	{
		FillBrush(_dc.Brush, ctm, _paint, canOpaque);
	}

	/// <summary>
	/// The brush color goes through OpaqueColor first. Patterned brushes get a repeating
	/// nearest-sampled image shader, except under Black or White, where the solid color stays.
	/// canOpaque false skips the MaskPen alpha cut.
	/// </summary>
	private void FillBrush(GdiBrush b, SKMatrix ctm, SKPaint s, bool canOpaque = true)
	{
		s.Reset();
		s.Style = SKPaintStyle.Fill;
		s.IsAntialias = true;
		s.BlendMode = MapBlendMode();
		s.Color = OpaqueColor(b.Color);

		bool patterned = b.Style is BrushStyle.Hatched or BrushStyle.Pattern or BrushStyle.DibPattern or BrushStyle.DibPatternPt;
		bool writes = _dc.Rop2 is not (Emf.Rop2.Black or Emf.Rop2.White);
		if (patterned && writes)
		{
			SKImage? source = b.Style == BrushStyle.Hatched ? HatchPattern(b) : b.Pattern;
			if (source is not null && ctm.TryInvert(out var inv))
			{
				// The local matrix inverts ctm and then offsets by the brush origin. As a result,
				// when the canvas draws under ctm, tiles keep their pixel size and start at the
				// brush origin.
				SKMatrix brushToDevice = inv.PreConcat(
					SKMatrix.CreateTranslation(_dc.BrushOrigin.X, _dc.BrushOrigin.Y));
				SKShader shader = SKShader.CreateImage(source, SKShaderTileMode.Repeat,
					SKShaderTileMode.Repeat, new SKSamplingOptions(SKFilterMode.Nearest), brushToDevice);

				// A mono pattern is recolored through a color filter. The unwrapped shader is
				// disposed after wrapping.
				if (b.MonoPattern)
				{
					using SKColorFilter f = SKColorFilter.CreateColorMatrix(MonoPatternMatrix(_dc.TextColor, _dc.BkColor));
					SKShader bound = shader.WithColorFilter(f);
					shader.Dispose();
					shader = bound;
				}

				s.Shader = shader;
				// The color is set to opaque black so only the shader's colors show. The shader
				// goes to _disposables because the paint still holds it after this method returns.
				s.Color = SKColors.Black;
				_disposables.Add(shader);
			}
		}

		if (canOpaque)
			ApplyRop2Alpha(s);
	}

	/// <summary>
	/// Only the source red channel drives the output: red 0 gives color a, red 1 gives a + (b − a)
	/// = b, and values in between blend linearly. Green and blue inputs are ignored and alpha
	/// passes through. Called with the text and background colors.
	/// </summary>
	private static float[] MonoPatternMatrix(SKColor a, SKColor b)
	{
		float red = ToUnit(b.Red) - ToUnit(a.Red);
		float green = ToUnit(b.Green) - ToUnit(a.Green);
		float blue = ToUnit(b.Blue) - ToUnit(a.Blue);
		return
		[
			red, 0, 0, 0, ToUnit(a.Red),
			green, 0, 0, 0, ToUnit(a.Green),
			blue, 0, 0, 0, ToUnit(a.Blue),
			0, 0, 0, 1, 0,
		];
	}

	/// <summary>
	/// Builds an 8×8 tile, cached by hatch, brush color, background color and opacity. The
	/// background is transparent unless BkMode is Opaque. Cross inks row 0 and column 0, giving 15
	/// pixels. DiagonalCross inks 16 pixels, because its two diagonals never share a cell in an
	/// even size. An unknown hatch leaves only background.
	/// </summary>
	private SKImage? HatchPattern(GdiBrush b)
	{
		bool opaque = _dc.BkMode == BkMode.Opaque;
		var key = (b.Hatch, b.Color, _dc.BkColor, opaque);
		if (_hatchCache.TryGetValue(key, out SKImage? image)) return image;

		const int Size = 8;
		using var bmp = new SKBitmap(new SKImageInfo(Size, Size, SKColorType.Bgra8888, SKAlphaType.Premul));
		SKColor bg = opaque ? _dc.BkColor : SKColors.Transparent;
		for (int y = 0; y < Size; y++)
		{
			for (int x = 0; x < Size; x++)
			{
				bool ink = b.Hatch switch
				{
					HatchStyle.Horizontal => y == 0,
					HatchStyle.Vertical => x == 0,
					HatchStyle.Diagonal => x == y,
					HatchStyle.Antidiagonal => x == Size - 1 - y,
					HatchStyle.Cross => x == 0 || y == 0,
					HatchStyle.DiagonalCross => x == y || x == Size - 1 - y,
					_ => false,
				};
				bmp.SetPixel(x, y, ink ? b.Color : bg);
			}
		}

		bmp.SetImmutable();
		SKImage img = SKImage.FromBitmap(bmp);
		_hatchCache[key] = img;
		_disposables.Add(img);
		return img;
	}

	/// <summary>
	/// Besides choosing the mode, each call adds a note to the result for MergePen and for every
	/// mode not listed.
	/// </summary>
	private SKBlendMode MapBlendMode()
	{
		switch (_dc.Rop2)
		{
			case Emf.Rop2.Black:
			case Emf.Rop2.Copy:
			case Emf.Rop2.White:
				return SKBlendMode.SrcOver;
			case Emf.Rop2.MaskPen:
				return SKBlendMode.SrcOver;
			case Emf.Rop2.MergePen:
				_result.Note("rop2:15");
				return SKBlendMode.Lighten;
			default:
				_result.Note($"rop2:{_dc.Rop2}");
				return SKBlendMode.SrcOver;
		}
	}

	private SKColor OpaqueColor(SKColor c) => _dc.Rop2 switch
	{
		Emf.Rop2.Black => SKColors.Black,
		Emf.Rop2.White => SKColors.White,
		_ => c,
	};

	/// <summary>
	/// MaskPen scales alpha by 170/255 with integer division, so 255 becomes 170 and 128 becomes
	/// 85.
	/// </summary>
	private void ApplyRop2Alpha(SKPaint paint)
	{
		if (_dc.Rop2 == Emf.Rop2.MaskPen)
		{
			paint.Color = paint.Color.WithAlpha((byte)(paint.Color.Alpha * 170 / 255));
		}
	}

	/// <summary>
	/// Plays one EMF record by index and skips other families. The first call of a section saves
	/// the canvas, clips to _outputRect and saves again. Invalid records are noted and not counted.
	/// Any exception except OutOfMemoryException is noted, and the record still counts as played.
	/// </summary>
	internal void PlayInterleaved(int index)
	{
		MetafileRecord rec = _document.Records[index];
		if (rec.Family != RecordFamily.Emf) return;
		if (!_sectionActive)
		{
			_fullMetaSave = _canvas.Save();
			_canvas.ClipRect(_outputRect, SKClipOperation.Intersect, true);
			_bodyClipSave = _canvas.Save();
			_bodyClipPushed = _dc.Clip is not null || _dc.MetaClip is not null;
			_sectionActive = true;
		}

		_recordIndex = index;
		if (!rec.IsValid)
		{
			_result.Note(rec.Status == RecordStatus.Unknown
				? "unknown-record"
				: "malformed:" + EmfRecordTypes.Name(rec.Type));
			return;
		}

		var type = (EmfRecordType)rec.Type;
		LogRecord(type, rec);

		try
		{
			PlayRecord(type, rec.Slice(_document.Data.Span), rec);
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			_result.Note("player-error:" + EmfRecordTypes.Name(rec.Type) + ":" + ex.GetType().Name);
		}

		_result.RecordsPlayed++;
	}

	/// <summary>
	/// Restores path attributes, then the canvas, back to the count from before the section opened.
	/// Calls while no section is active do nothing.
	/// </summary>
	internal void EndSection()
	{
		if (!_sectionActive) return;
		RestorePathAttributes();
		_canvas.RestoreToCount(_fullMetaSave);
		_sectionActive = false;
	}

	/// <summary>
	/// Reading this property has side effects: it closes any open section and marks the result as
	/// played.
	/// </summary>
	internal MetafilePlayResult InterleavedResult
	{
		get
		{
			EndSection();
			_result.Played = true;
			return _result;
		}
	}

	/// <summary>
	/// One 12-point font per typeface is cached only for glyph lookups.
	/// </summary>
	private ushort GlyphIn(SKTypeface tf, int cp)
	{
		if (!_glyphFontCache.TryGetValue(tf, out SKFont? f))
		{
			f = new SKFont(tf, 12f, 1f, 0f);
			_glyphFontCache[tf] = f;
			_disposables.Add(f);
		}

		return f.GetGlyph(cp);
	}

	/// <summary>
	/// Null results are cached too. A weight of 0 is passed on as 400, and codepoint 0 is passed.
	/// </summary>
	private SKTypeface? Resolve(GdiFont font)
	{
		if (_resolveCache.TryGetValue(font, out SKTypeface? tf))
			return tf;
		tf = _fonts.Resolve(font.Face, font.Weight == 0 ? 400 : font.Weight, font.Italic,
			font.Charset, 0);
		_resolveCache[font] = tf;
		return tf;
	}

	/// <summary>
	/// Cached per font and codepoint pair, including null results.
	/// </summary>
	private SKTypeface? ResolveFallback(GdiFont font, int codepoint)
	{
		if (_fallbackCache.TryGetValue((font, codepoint), out SKTypeface? tf))
			return tf;

		tf = _fonts.Resolve(font.Face, font.Weight == 0 ? 400 : font.Weight, font.Italic,
			font.Charset, codepoint);
		_fallbackCache[(font, codepoint)] = tf;
		return tf;
	}

	private void DrawText(EmfText text, uint options)
	{
		var run = TextRun.FromData(text, _dc.Font);
		DrawPlainText(in run, options);
	}

	/// <summary>
	/// Rotates by (a, b) and offsets y by e. For example, a = 1 and b = 0 map (x, y) to (x, e + y).
	/// </summary>
	private static SKPoint Transform(float a, float b, float e, SKPoint p) =>
		new(a * p.X - b * p.Y, e + a * p.Y + b * p.X);

	/// <summary>
	/// Returns k, the number of stored glyphs, which can be less than EntryCount because surrogate
	/// pairs merge into one glyph and dropped glyphs (gid 0, not missing) store nothing. The output
	/// arrays need room for every entry. advanceWorld and downWorld return the total pen offset.
	/// </summary>
	private int LayoutText(in TextRun t, GdiFont font, SKTypeface primary,
		float scale, float rowStep, float emSize, float scaleX, ushort[] glyphs, SKTypeface?[] faces,
		float[] advances, float[] rises, out float advanceWorld, out float downWorld)
	{
		int n = t.EntryCount();
		uint options = t.Options();
		ReadOnlySpan<int> advs = t.Dx();
		bool pairs = (options & EmrText.EtoPdy) != 0;
		bool indexed = (options & EmrText.EtoGlyphIndex) != 0;
		ReadOnlySpan<char> utf16 = t.Utf16();
		ReadOnlySpan<byte> utf8 = t.Utf8();
		// Glyph indices are used only when the resolved family matches the requested face,
		// ignoring case. Otherwise every index becomes 0.
		bool familyMatch = !indexed || primary.FamilyName.Equals(font.Face, StringComparison.OrdinalIgnoreCase);
		if (indexed && !familyMatch)
			_result.Note("glyph-index-without-face");

		SKFont? probe = null;
		int k = 0;
		float dx = 0;
		float dy = 0;
		try
		{
			for (int i = 0; i < n; i++)
			{
				int r = t.IsUtf16() ? utf16[i] : utf8[i];
				int adv = 1;
				// For example, D83D followed by DE00 becomes 0x1F600 with adv 2, and the i += adv
				// − 1 step skips the low surrogate.
				if (!indexed && t.IsUtf16() && char.IsHighSurrogate((char)r) && i + 1 < n && char.IsLowSurrogate(utf16[i + 1]))
				{
					r = char.ConvertToUtf32((char)r, utf16[i + 1]);
					adv = 2;
				}

				(SKTypeface? face, ushort gid, bool missing) = indexed
					? (primary, familyMatch ? (ushort)r : (ushort)0, false)
					: Codepoint(font, primary, r, t.SymbolFallback());

				float tx;
				float ty = 0;
				// Per-unit Dx values are summed across both units of a pair, starting from
				// AdvScaleX. With EtoPdy the values come as x,y pairs, so unit 1 reads x at 2 and
				// y at 3. The y sum is subtracted from dy.
				if (advs.Length > 0)
				{
					tx = t.AdvScaleX();
					for (int ai = 0; ai < adv; ai++)
					{
						int di = pairs ? (i + ai) * 2 : i + ai;
						tx += di < advs.Length ? advs[di] : 0;
						if (pairs && di + 1 < advs.Length)
							ty += advs[di + 1];
					}

					tx *= scale;
					ty *= rowStep;
				}
				else
				{
					// Without Dx the probe font is created once, given each face in turn, and
					// disposed in finally. A dropped glyph adds no width, while a space also adds
					// ExtraSpacePerSpace before scaling.
					probe ??= new SKFont(face, emSize) { ScaleX = scaleX };
					probe.Typeface = face;
					tx = (gid == 0 && !missing ? 0f : probe.GetGlyphWidths(new ReadOnlySpan<ushort>(in gid))[0])
						+ (t.AdvScaleX() + (r == 0x20 ? t.ExtraSpacePerSpace() : 0f)) * scale;
				}

				if (gid != 0 || missing)
				{
					glyphs[k] = gid;
					faces[k] = face;
					advances[k] = dx;
					rises[k] = dy;
					k++;
				}

				dx += tx;
				dy -= ty;
				i += adv - 1;
			}
		}
		finally
		{
			probe?.Dispose();
		}

		advanceWorld = dx;
		downWorld = dy;
		return k;
	}

	/// <summary>
	/// In symbol mode, codes F000–F0FF and codes up to FF reduce to their low byte lo; for example,
	/// F041 gives 41. A symbol-encoded face tries F000|lo and then lo, and if both fail it returns
	/// gid 0 marked missing, so the glyph is kept.
	/// </summary>
	private (SKTypeface Face, ushort Gid, bool Missing) Codepoint(
		GdiFont font, SKTypeface primary, int r, bool symbol)
	{
		if (symbol)
		{
			int lo = r is >= 0xF000 and <= 0xF0FF ? r & 0xFF : r <= 0xFF ? r : -1;
			if (lo >= 0)
			{
				if (FaceMetrics.Of(primary).IsSymbolEncoded)
				{
					ushort symbolGid = GlyphIn(primary, 0xF000 | lo);
					if (symbolGid == 0)
						symbolGid = GlyphIn(primary, lo);
					if (symbolGid == 0)
						_result.Note("symbol-notdef");
					return (primary, symbolGid, symbolGid == 0);
				}
				int remapped = SymbolEncoding.ToUnicode(font.Face, lo);
				if (remapped > 0)
					_result.Note("symbol-remap");
				r = remapped > 0 ? remapped : lo;
			}
		}

		ushort gid = GlyphIn(primary, r);
		if (gid != 0)
			return (primary, gid, false);

		// Control codes, DEL, zero-width space and BOM return gid 0 without missing, so LayoutText
		// drops them and adds no glyph width.
		bool default_ignorable = r < 0x20 || r is 0x7F or 0x200B or 0xFEFF;
		if (default_ignorable)
			return (primary, 0, false);

		SKTypeface faceFb = ResolveFallback(font, r);
		gid = GlyphIn(faceFb, r);
		// Even a failed fallback returns missing false, so the character is dropped rather than
		// drawn.
		if (gid == 0)
			_result.Note("missing-glyph");
		return (faceFb, gid, false);
	}

	/// <summary>
	/// Groups consecutive glyphs that have the same typeface reference into one positioned run
	/// each. Synthetic bold applies when weight 600 or more is requested and the face is lighter. A
	/// −0.25 skew applies when italic is requested and the face is upright. Positions are absolute,
	/// so the blob is drawn at (0,0).
	/// </summary>
	private void BuildAndDrawTextBlob(GdiFont font, ReadOnlySpan<ushort> glyphs,
		ReadOnlySpan<SKTypeface?> faces, ReadOnlySpan<float> advances, ReadOnlySpan<float> rises,
		float x, float y, float y3d,
		float emSize, float scale, SKPoint axis)
	{
		using var builder = new SKTextBlobBuilder();
		int gi = 0;
		while (gi < glyphs.Length)
		{
			SKTypeface tf = faces[gi]!;
			int running = gi + 1;
			for (;
				running < glyphs.Length && faces[running] == tf;
				running++)
			{
			}

			ReadOnlySpan<ushort> gl = glyphs.Slice(gi, running - gi);
			using var f = new SKFont(_fonts.InkFace(tf, gl), emSize, 1f, 0f)
			{
				ScaleX = scale, Subpixel = true, LinearMetrics = true, Edging = SKFontEdging.Antialias,
			};
			SKFontStyle fs = tf.FontStyle;
			if (font.Weight >= 600 && fs.Weight < 600)
				f.Embolden = true;
			if (font.Italic && fs.Slant == SKFontStyleSlant.Upright)
				f.SkewX = -0.25f;

			var run = builder.AllocatePositionedRun(f, gl.Length);
			gl.CopyTo(run.Glyphs);
			Span<SKPoint> pos = run.Positions;
			for (int j = 0; j < gl.Length; j++)
				pos[j] = Transform(x + advances[gi + j], y + rises[gi + j], y3d, axis);
			gi = running;
		}

		using SKTextBlob? blob = builder.Build();
		if (blob is null) return;
		_paint.Reset();
		_paint.IsAntialias = true;
		_paint.Color = _dc.TextColor;
		_canvas.DrawText(blob, 0, 0, _paint);
		_result.GlyphsDrawn += glyphs.Length;
	}

	/// <summary>
	/// Without font metrics, the underline sits 0.1 em below y and the strikeout 0.3 em above.
	/// Thickness is 0.05 em, with a minimum of 0.5. For example, emSize 20 puts the underline at
	/// y+2, 1 thick, and the strikeout at y−6.
	/// </summary>
	private void DrawEmulatedDecoration(GdiFont font, SKTypeface tf, float emSize, float scale,
		float x, float width, float y)
	{
		using var f = new SKFont(tf, emSize, 1f, 0f) { ScaleX = scale };
		SKFontMetrics m = f.Metrics;
		_paint.Reset();
		_paint.IsAntialias = true;
		_paint.Color = _dc.TextColor;

		if (font.Underline)
		{
			float u = m.UnderlinePosition ?? emSize * 0.1f;
			float t = MathF.Max(m.UnderlineThickness ?? emSize * 0.05f, 0.5f);
			_canvas.DrawRect(new SKRect(x, y + u, x + width, y + u + t), _paint);
		}

		if (font.StrikeOut)
		{
			float s = m.StrikeoutPosition ?? -emSize * 0.3f;
			float t = MathF.Max(m.StrikeoutThickness ?? emSize * 0.05f, 0.5f);
			_canvas.DrawRect(new SKRect(x, y + s, x + width, y + s + t), _paint);
		}
	}

	/// <summary>
	/// Standardized turns a reversed rectangle into a proper one, so Left 10 and Right 4 still fill
	/// from 4 to 10.
	/// </summary>
	private void ExecuteRop4(RectL rect, SKColor color)
	{
		ApplyNotRop2();
		SetCanvasMatrix(DeviceMatrix());
		_paint.Reset();
		_paint.IsAntialias = true;
		_paint.Color = color;
		_canvas.DrawRect(
			SKRect.Create(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top).Standardized,
			_paint);
	}
}
