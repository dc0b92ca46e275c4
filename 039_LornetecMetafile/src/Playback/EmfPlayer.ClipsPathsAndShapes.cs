/*
 * Plays EMF records that create fonts and palettes, set clipping, build paths and draw shapes onto
 * a Skia canvas. Shape records fill the shared `_geometry` builder in logical units.
 * `DrawOrAppend` then either draws that geometry at once or, while a path bracket is open, appends
 * it to `_path`, which holds device coordinates. Clip changes build device-space `SKPath`s, store
 * them in `_current.Clip` and set `_clipDirty`, so the canvas clip is only rebuilt by `FlushClip`
 * right before drawing. Paths made along the way are tracked in `_paths` or `_clipPaths`:
 * unreferenced clip paths are freed by `SweepClipPaths`, and everything else is freed in
 * `Dispose`.
 */
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

internal sealed partial class EmfPlayer : IDisposable
{
	/// <summary>
	/// Copies the record's fields into a `GdiFont` stored under the record's handle. The face name
	/// is interned, so fonts that share a face also share one string instance.
	/// </summary>
	private void CreateFont(EmfFontRecord record) => SelectObject(record.Handle, new GdiFont
	{
		Height = record.Height,
		Width = record.Width,
		Escapement = record.Escapement,
		Orientation = record.Orientation,
		Weight = record.Weight,
		Italic = record.Italic,
		Underline = record.Underline,
		StrikeOut = record.StrikeOut,
		Charset = (MetafileCharset)record.CharSet,
		Face = string.Intern(record.FaceName.ToString())
	});

	private void CreatePalette(EmfPaletteRecord record)
	{
		// The array size comes from `record.Count`, and the loop reads that many values from
		// `Entries`.
		var colors = new SKColor[record.Count];
		var entries = record.Entries;
		for (var i = 0; i < colors.Length; i++)
		{
			// The low byte of each entry is red, the next is green and the third is blue; the top
			// byte is dropped. For example, 0x00FF8000 gives red 0x00, green 0x80 and blue 0xFF,
			// always fully opaque.
			uint e = entries[i];
			colors[i] = new SKColor((byte)e, (byte)(e >> 8), (byte)(e >> 16)); // PC_RESERVED ignored
		}
		SelectObject(record.Handle, new GdiPalette { Entries = colors });
	}

	private void SetPaletteEntries(EmfPaletteRecord record)
	{
		// Missing handles, objects that are not palettes, and the shared default palette are all
		// skipped, so the default is never mutated.
		var palette = GetObject(record.Handle) as GdiPalette;
		if (palette is null || ReferenceEquals(palette, GdiPalette.Default)) return;
		var entries = record.Entries;
		// `end` is one past the last index written. For example, with 16 entries, Start 14 and 4
		// new values, `end` is 18, the palette grows to 18 and all four values land. Growth stops
		// past 65536, and then the loop writes only the indices that already fit.
		int end = record.Start + entries.Length;
		if (end > palette.Entries.Length && end <= 65536)
		{
			var resized = palette.Entries;
			Array.Resize(ref resized, end);
			palette.Entries = resized;
		}
		for (var i = 0; i < entries.Length && record.Start + i < palette.Entries.Length; i++)
		{
			uint e = entries[i];
			palette.Entries[record.Start + i] = new SKColor((byte)e, (byte)(e >> 8), (byte)(e >> 16));
		}
	}

	/// <summary>
	/// Paths tracked here live until `Dispose`.
	/// </summary>
	private SKPath TrackPath(SKPath path)
	{
		_paths.Add(path);
		return path;
	}

	/// <summary>
	/// Clip paths are kept apart from `_paths` so that `SweepClipPaths` can free them early.
	/// </summary>
	private SKPath TrackClipPath(SKPath path)
	{
		_clipPaths.Add(path);
		return path;
	}

	/// <summary>Live clip-path count.</summary>
	internal int RetainedClipPaths => _clipPaths.Count;

	/// <summary>Drop clip paths no reachable snapshot (current or any save depth) references.</summary>
	private void SweepClipPaths()
	{
		// Paths are compared by identity, because the current state and each saved state can hold
		// the same path instance.
		var referenced = new HashSet<SKPath>(ReferenceEqualityComparer.Instance);
		MarkReferenced(_current, referenced);
		foreach (var state in _saved) MarkReferenced(state, referenced);
		// Compacts the list in place and keeps its order; each path no state references is
		// disposed.
		int kept = 0;
		for (int i = 0; i < _clipPaths.Count; i++)
		{
			var path = _clipPaths[i];
			if (referenced.Contains(path))
				_clipPaths[kept++] = path;
			else
				path.Dispose();
		}
		_clipPaths.RemoveRange(kept, _clipPaths.Count - kept);
		// The next sweep threshold is twice the survivor count, with a floor of 64. For example,
		// 10 survivors give 64 and 100 survivors give 200.
		_clipSweepAt = Math.Max(64, kept * 2);
	}

	private SKPath DeviceRectPath(RectL rect)
	{
		// The width and height come from Right−Left and Bottom−Top, so reversed coordinates give a
		// negative size. The logical rectangle is mapped to device space with `Dev()`.
		var path = TrackPath(RectPath(SKRect.Create(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top)));
		TransformPath(path, Dev());
		return path;
	}

	private void ClipRect(RectL rect, SKPathOp op)
	{
		// Pending output is flushed first, so it is drawn under the clip that was active when it
		// was issued.
		FlushPending();
		var path = TrackClipPath(RectPath(SKRect.Create(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top)));
		TransformPath(path, Dev());
		CombineClip(path, op);
	}

	private void CombineClip(SKPath path, SKPathOp op)
	{
		// A null clip means unclipped. Intersecting with it yields the new path itself, and a
		// union with it stays null.
		var clip = _current.Clip;
		SKPath? result;
		if (clip is null)
		{
			if (op is SKPathOp.Intersect or SKPathOp.Union)
			{
				result = op == SKPathOp.Intersect ? path : null;
			}
			else
			{
				// The other operations need an explicit "everything" shape, so a ±1e7 square
				// stands in. XOR with everything equals everything minus the path, so Difference
				// is used for it.
				using var everything = RectPath(new SKRect(-1e7f, -1e7f, 1e7f, 1e7f));
				result = everything.Op(path, op == SKPathOp.Xor ? SKPathOp.Difference : op);
				if (result is null)
				{
					_diagnostics.Note("clip-op-failed");
					return;
				}
			}
		}
		else if (op == SKPathOp.Intersect && clip.IsRect && path.IsRect)
		{
			// Fast path for two rectangles. For example, (0,0,100,100) ∩ (50,50,150,150) gives
			// (50,50,100,100). An empty overlap yields an empty path, which clips out all drawing.
			var bounds = clip.Bounds;
			bounds.Intersect(path.Bounds);
			result = bounds.Width > 0f && bounds.Height > 0f ? RectPath(bounds) : new SKPath();
		}
		else
		{
			result = clip.Op(path, op);
			// If the Skia operation fails, the clip is left unchanged and a diagnostic is noted.
			if (result is null)
			{
				_diagnostics.Note("clip-op-failed");
				return;
			}
		}
		// New result paths are tracked even when they are then rejected, so a later sweep frees
		// them. A result over `MaxClipPoints` leaves the old clip in place.
		if (result is not null && !ReferenceEquals(result, path))
		{
			TrackClipPath(result);
			if (result.PointCount > _options.Limits.MaxClipPoints)
			{
				_diagnostics.Note("clip-complexity");
				return;
			}
		}
		_current.Clip = result;
		// The canvas is not touched here; `FlushClip` applies the change lazily.
		_clipDirty = true;
	}

	private void ExtSelectClipRgn(EmfRegionRecord record)
	{
		FlushPending();
		// Mode 5 replaces the clip. Modes 1–4 intersect, unite, XOR or subtract, and any other
		// value intersects.
		uint mode = record.Mode;
		var region = record.Region;
		// An empty region only matters for mode 5, where it removes clipping entirely.
		if (region.IsEmpty)
		{
			if (mode == 5)
			{
				_current.Clip = null;
				_clipDirty = true;
			}
			return;
		}
		var rects = region.Rects;
		if (rects.Length == 0)
		{
			// A region with no rectangles gives an empty clip for intersect or copy, which hides
			// all later drawing.
			if (mode is 1 or 5)
			{
				_current.Clip = TrackClipPath(new SKPath());
				_clipDirty = true;
			}
			return;
		}
		var builder = new SKPathBuilder();
		// Region rectangles are used as they are, without the `Dev()` mapping that `ClipRect`
		// applies.
		foreach (var r in rects)
			builder.AddRect(new SKRect(r.Left, r.Top, r.Right, r.Bottom), SKPathDirection.Clockwise);
		var path = TrackClipPath(builder.Detach());
		builder.Dispose();
		if (mode == 5)
		{
			_current.Clip = path;
			_clipDirty = true;
			return;
		}
		CombineClip(path, mode switch
		{
			1 => SKPathOp.Intersect,
			2 => SKPathOp.Union,
			3 => SKPathOp.Xor,
			4 => SKPathOp.Difference,
			_ => SKPathOp.Intersect
		});
	}

	private void OffsetClipRgn(PointL offset)
	{
		if (_current.Clip is null) return;
		// The logical offset is turned into a device delta by mapping both the origin and the
		// offset and subtracting, which cancels the matrix translation. For example, with scale 2
		// and translate (10,10), an offset of (3,4) maps to (16,18) minus (10,10), giving (6,8).
		var matrix = Dev();
		var origin = matrix.MapPoint(0f, 0f);
		var moved = matrix.MapPoint(offset.X, offset.Y);
		// The clip is copied before moving it, so a saved state holding the old path keeps it
		// unchanged.
		var path = TrackClipPath(new SKPath(_current.Clip));
		path.Offset(moved.X - origin.X, moved.Y - origin.Y);
		_current.Clip = path;
		_clipDirty = true;
	}

	private void SetMetaRgn()
	{
		// The effective clip becomes the meta clip and the ordinary clip resets to none; without a
		// clip nothing changes.
		if (_current.Clip is null) return;
		_current.MetaClip = _current.EffectiveClip(_clipPaths);
		_current.Clip = null;
		_clipDirty = true;
	}

	private void SelectClipPath(uint mode)
	{
		FlushPending();
		// Without an open path bracket this record does nothing. Otherwise the bracket is closed
		// and its path becomes the clip operand.
		if (_path is null) return;
		// Fill mode 2 selects winding; every other value selects even-odd.
		_path.FillType = _current.PolyFillMode == 2 ? SKPathFillType.Winding : SKPathFillType.EvenOdd;
		var path = _path.Detach();
		_path.Dispose();
		_path = null;
		_pathActive = false;
		if (mode == 5)
		{
			_current.Clip = TrackClipPath(path);
			_clipDirty = true;
			return;
		}
		var tracked = TrackClipPath(path);
		// Mode 1 and any value outside 2–5 intersect.
		CombineClip(tracked, mode switch
		{
			2 => SKPathOp.Union,
			3 => SKPathOp.Xor,
			4 => SKPathOp.Difference,
			_ => SKPathOp.Intersect
		});
	}

	private void FlushClip()
	{
		if (!_clipDirty) return;
		// A canvas clip can only shrink, so the canvas is restored to the saved count and saved
		// again before the new clip is applied. Anything saved after that count is undone as well.
		_canvas.RestoreToCount(_clipSnapshotCount);
		_clipSnapshotCount = _canvas.Save();
		var clip = _current.EffectiveClip(_clipPaths);
		if (clip is not null)
		{
			// Clip paths are already in device coordinates, so the device matrix is set before
			// clipping.
			SetCanvasMatrix(_deviceMatrix);
			_canvas.ClipPath(clip, SKClipOperation.Intersect, true);
		}
		_clipDirty = false;
	}

	private void SetCanvasMatrix(SKMatrix matrix) => _canvas.SetMatrix(matrix);

	private static void TransformPath(SKPath path, SKMatrix matrix) => path.Transform(matrix);

	/// <summary>
	/// The caller owns the returned path and must track or dispose it.
	/// </summary>
	internal static SKPath RectPath(SKRect rect)
	{
		using var builder = new SKPathBuilder();
		builder.AddRect(rect, SKPathDirection.Clockwise);
		return builder.Detach();
	}

	public void Dispose()
	{
		foreach (var path in _paths) path.Dispose();
		foreach (var path in _clipPaths) path.Dispose();
		foreach (var obj in _objects) obj.Dispose();
		_path?.Dispose();
		_eraseClip?.Dispose();
		_geometry.Dispose();
		_fillPaint.Dispose();
		_strokePaint.Dispose();
	}

	private void EnsurePath()
	{
		// Starting a bracket discards any unfinished one. The pending flags make the first segment
		// begin a figure at the current position.
		_path?.Dispose();
		_path = new SKPathBuilder();
		_pathStartPending = true;
		_pathActive = true;
		_pathMovePending = true;
	}

	private void TouchPathFigure()
	{
		// Emits the figure's opening `MoveTo` once; later segments continue the same figure.
		if (_pathMovePending || _pathStartPending)
		{
			var p = Dev().MapPoint(_current.CurrentPosition);
			_path.MoveTo(p);
			_pathMovePending = false;
			_pathStartPending = false;
		}
	}

	private void EndActivePath(bool fill, bool stroke)
	{
		if (_path is null) return;
		// Uses the same rule as `SelectClipPath`: mode 2 is winding, otherwise even-odd.
		_path.FillType = PolyFillType;
		var result = _path.Detach();
		_path.Dispose();
		_path = null;
		_pathActive = false;
		_paths.Add(result);

		// With an HDC layer active, a visible stroke flushes the layer first. Otherwise, when
		// there is nothing to fill or `DefersToHdcLayer` accepts the path, the path is not drawn
		// here.
		if (HasHdcLayer())
		{
			if (stroke && !_current.Pen.IsNull)
				FlushHdcLayer();
			else if (!fill || _current.Brush.IsNull || _current.Rop2 == 11 || DefersToHdcLayer(result, _current.Brush, null))
				return;
		}

		FlushPending();
		// When `Rop2` is 11, nothing is drawn, but pending output is still flushed.
		if (_current.Rop2 == 11) return;
		FlushClip();
		if (fill && !_current.Brush.IsNull)
		{
			// The path is already in device units, so the brush is applied with an identity matrix
			// under the device matrix.
			SetCanvasMatrix(_deviceMatrix);
			ApplyBrush(SKMatrix.Identity, true);
			_canvas.DrawPath(result, _fillPaint);
		}
		if (stroke && !_current.Pen.IsNull)
		{
			// Outline generation happens in logical units, then renders in device
			// pixels with a reset matrix.
			if (Dev().TryInvert(out var inverse))
			{
				// The copy is tracked so that it is disposed along with the player.
				var device = TrackPath(new SKPath(result));
				device.Transform(inverse);
				StrokePath(device);
			}
			else _diagnostics.Note("singular-transform");
		}
	}

	private void WidenPath()
	{
		// Nothing happens without a bracket, with a null pen, or when the device matrix cannot be
		// inverted.
		if (_path is null || _current.Pen.IsNull || !Dev().TryInvert(out var inverse)) return;
		using var logical = _path.Snapshot();
		TransformPath(logical, inverse);
		ApplyPen(out _, true);
		using var widened = _strokePaint.GetFillPath(logical);
		// `ApplyPen` may set a path effect on the shared stroke paint, so it is cleared so later
		// strokes do not inherit it.
		_strokePaint.PathEffect = null;
		if (widened is not null)
		{
			TransformPath(widened, Dev());
			_path.Dispose();
			_path = new SKPathBuilder(widened);
			// The widened outline replaces the bracket's path, and the next segment starts a new
			// figure at the current position.
			_pathMovePending = true;
		}
	}

	private SKPathFillType PolyFillType => _current.PolyFillMode != 2 ? SKPathFillType.EvenOdd : SKPathFillType.Winding;

	private void MoveToEx(PointL point)
	{
		// The position is kept in logical units. Inside a bracket, a new figure starts at once at
		// its device position.
		_current.CurrentPosition = new SKPoint(point.X, point.Y);
		if (_pathActive && _path is not null)
		{
			_path.MoveTo(Dev().MapPoint(_current.CurrentPosition));
			_pathMovePending = false;
			_pathStartPending = false;
		}
	}

	private void LineTo(PointL point)
	{
		var target = new SKPoint(point.X, point.Y);
		if (_pathActive && _path is not null)
		{
			TouchPathFigure();
			_path.LineTo(Dev().MapPoint(target));
		}
		else
		{
			// Outside a bracket, one stroked segment is drawn from the current position, and the
			// position then moves to the target either way.
			_geometry.Reset();
			_geometry.MoveTo(_current.CurrentPosition);
			_geometry.LineTo(target);
			DrawGeometry(false, true);
		}
		_current.CurrentPosition = target;
	}

	private void Poly(EmfRecordType type, EmfPolyRecord record)
	{
		int count = record.Count;
		if (count == 0) return;
		// "To" variants start at the current position and use every point, while the others start
		// at the first point.
		bool isTo = type is EmfRecordType.PolyBezierTo or EmfRecordType.PolylineTo
			or EmfRecordType.PolyBezierTo16 or EmfRecordType.PolylineTo16;
		bool bezier = type is EmfRecordType.PolyBezier or EmfRecordType.PolyBezierTo
			or EmfRecordType.PolyBezier16 or EmfRecordType.PolyBezierTo16;
		bool polygon = type is EmfRecordType.Polygon or EmfRecordType.Polygon16;
		_geometry.Reset();
		int start = 0;
		if (isTo)
		{
			_geometry.MoveTo(_current.CurrentPosition);
		}
		else
		{
			_geometry.MoveTo(PointAt(record, 0));
			start = 1;
		}
		if (bezier)
		{
			int i = start;
			// Béziers use groups of three points. For example, PolyBezier with 7 points moves to
			// p0 and adds curves p1–p3 and p4–p6. With 6 points, the curve p1–p3 is added and
			// p4–p5 are left over and noted.
			for (; i + 2 < count; i += 3)
				_geometry.CubicTo(PointAt(record, i), PointAt(record, i + 1), PointAt(record, i + 2));
			if (i < count)
				_diagnostics.Note("bezier-leftover-points");
		}
		else
		{
			for (int i = start; i < count; i++)
				_geometry.LineTo(PointAt(record, i));
		}
		if (polygon)
			_geometry.Close();
		if (isTo)
			_current.CurrentPosition = PointAt(record, count - 1);
		// Only polygons are filled and closed; every shape is stroked.
		DrawOrAppend(polygon, isTo, polygon);
	}

	private static SKPoint PointAt(EmfPolyRecord record, int index)
	{
		// The record holds either 16-bit or 32-bit points, and this picks the matching array.
		if (record.Is16)
		{
			var small = record.Points16[index];
			return new SKPoint(small.X, small.Y);
		}
		var point = record.Points32[index];
		return new SKPoint(point.X, point.Y);
	}

	private void Rectangle(RectL rect)
	{
		_geometry.Reset();
		_geometry.AddRect(InsideFrame(SKRect.Create(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top)), SKPathDirection.Clockwise);
		DrawClosedShape();
	}

	private void RoundRect(RectL rect, SizeL corner)
	{
		_geometry.Reset();
		// The corner size gives the full ellipse width and height, so each radius is half its
		// absolute value.
		_geometry.AddRoundRect(InsideFrame(SKRect.Create(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top)), Math.Abs(corner.Cx) / 2f, Math.Abs(corner.Cy) / 2f, SKPathDirection.Clockwise);
		DrawClosedShape();
	}

	private void Ellipse(RectL rect)
	{
		_geometry.Reset();
		_geometry.AddOval(InsideFrame(SKRect.Create(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top)), SKPathDirection.Clockwise);
		DrawClosedShape();
	}

	private SKRect InsideFrame(SKRect rect)
	{
		var pen = _current.Pen;
		// Applies only to pen style 6 that is geometric, wider than 1 and used outside a bracket.
		// The box is then shrunk by half the pen width per side so the stroke stays inside it; for
		// example, 0..100 with width 10 becomes 5..95.
		if (pen.LineStyle != 6 || pen.Cosmetic || pen.Width <= 1f || _pathActive) return rect;
		float half = pen.Width / 2f;
		var bounds = rect.Standardized;
		// A box no larger than the pen, or one with NaN size, collapses to its centre point.
		if (!(bounds.Width > pen.Width) || !(bounds.Height > pen.Width))
			return new SKRect(bounds.MidX, bounds.MidY, bounds.MidX, bounds.MidY);
		return new SKRect(bounds.Left + half, bounds.Top + half, bounds.Right - half, bounds.Bottom - half);
	}

	private void DrawClosedShape() => DrawOrAppend(true, false, true);

	private void Arc(EmfRecordType type, RectL box, PointL start, PointL end)
	{
		// The box is normalized, and only Chord and Pie boxes are inset by `InsideFrame`.
		var bounds = new SKRect(Math.Min(box.Left, box.Right), Math.Min(box.Top, box.Bottom), Math.Max(box.Left, box.Right), Math.Max(box.Top, box.Bottom));
		if (type is EmfRecordType.Chord or EmfRecordType.Pie)
			bounds = InsideFrame(bounds);
		if (bounds.Width <= 0f || bounds.Height <= 0f) return;
		float cx = bounds.MidX;
		float cy = bounds.MidY;
		// Angles come from the radial points, scaled to a unit circle so that the ellipse's aspect
		// ratio is respected.
		float startAngle = AngleOf(start, cx, cy, bounds);
		float sweep = AngleOf(end, cx, cy, bounds) - startAngle;
		// The sweep sign follows the arc direction, and equal angles yield a full 360°. For
		// example, start 0 and end 90 give 90 when clockwise and −270 otherwise.
		if (_current.ArcClockwise)
		{
			while (sweep <= 0f) sweep += 360f;
		}
		else
		{
			while (sweep >= 0f) sweep -= 360f;
		}
		_geometry.Reset();
		if (type == EmfRecordType.Pie)
		{
			// A pie runs from the centre along the arc and closes back to it.
			_geometry.MoveTo(cx, cy);
			_geometry.ArcTo(bounds, startAngle, sweep, false);
			_geometry.Close();
		}
		else if (type == EmfRecordType.ArcTo)
		{
			// ArcTo draws a line from the current position to the arc start, then moves the
			// position to the arc end.
			_geometry.MoveTo(_current.CurrentPosition);
			_geometry.ArcTo(bounds, startAngle, sweep, false);
			_current.CurrentPosition = PointOnEllipse(bounds, startAngle + sweep);
		}
		else
		{
			// The `forceMoveTo` argument is true, so Arc and Chord start a new contour; a chord
			// then closes with a straight edge.
			_geometry.ArcTo(bounds, startAngle, sweep, true);
			if (type == EmfRecordType.Chord)
				_geometry.Close();
		}
		bool closed = type is EmfRecordType.Chord or EmfRecordType.Pie;
		DrawOrAppend(closed, type == EmfRecordType.ArcTo, closed);
	}

	private static float AngleOf(PointL point, float cx, float cy, SKRect bounds)
	{
		float dx = (point.X - cx) / (bounds.Width / 2f);
		float dy = (point.Y - cy) / (bounds.Height / 2f);
		// A radial point at the centre has no direction and gives 0°.
		if (dx != 0f || dy != 0f)
			return MathF.Atan2(dy, dx) * 180f / MathF.PI;
		return 0f;
	}

	private void AngleArc(EmfAngleArcRecord record)
	{
		float radius = record.Radius;
		var oval = new SKRect(record.Center.X - radius, record.Center.Y - radius, record.Center.X + radius, record.Center.Y + radius);
		_geometry.Reset();
		_geometry.MoveTo(_current.CurrentPosition);
		// Record angles are negated, so positive values turn opposite to Skia's positive angles.
		_geometry.ArcTo(oval, -record.StartAngle, -record.SweepAngle, false);
		_current.CurrentPosition = PointOnEllipse(oval, -record.StartAngle - record.SweepAngle);
		DrawOrAppend(false, true, false);
	}

	private void SetPixel(PointL point, ColorRef color)
	{
		// Draws one unantialiased device pixel at the floored mapped position, after the layer,
		// pending output and clip are brought up to date.
		var p = Dev().MapPoint(point.X, point.Y);
		FlushHdcLayer();
		FlushPending();
		FlushClip();
		SetCanvasMatrix(_deviceMatrix);
		_fillPaint.Reset();
		_fillPaint.IsAntialias = false;
		_fillPaint.Color = ToColor(color);
		_canvas.DrawRect(SKRect.Create(MathF.Floor(p.X), MathF.Floor(p.Y), 1f, 1f), _fillPaint);
	}

	private void FillRegion(EmfRecordType type, EmfRegionRecord record)
	{
		// FrameRgn and InvertRgn are only noted.
		if (type is EmfRecordType.FrameRgn or EmfRecordType.InvertRgn)
		{
			_diagnostics.Note("record:" + EmfRecordTypes.Name((uint)type));
			return;
		}
		// FillRgn takes its brush from a handle, and other types use the current brush. A missing
		// brush draws nothing.
		var brush = type == EmfRecordType.FillRgn ? GetObject(record.BrushHandle) as GdiBrush : _current.Brush;
		if (brush is null) return;
		_geometry.Reset();
		foreach (var r in record.Region.Rects)
			_geometry.AddRect(new SKRect(r.Left, r.Top, r.Right, r.Bottom), SKPathDirection.Clockwise);
		var savedBrush = _current.Brush;
		var savedPen = _current.Pen;
		// The brush and pen are swapped temporarily so that `DrawGeometry` fills without an
		// outline, then restored.
		_current.Brush = brush;
		_current.Pen = GdiPen.NullPen;
		DrawGeometry(true, false);
		_current.Brush = savedBrush;
		_current.Pen = savedPen;
	}

	private void GradientFill(EmfGradientFillRecord record)
	{
		FlushHdcLayer();
		FlushPending();
		FlushClip();
		SetCanvasMatrix(LogicalMatrix());
		var vertices = record.Vertices;
		int vertexCount = record.VertexCount;
		var shapes = record.Shapes;
		_fillPaint.Reset();
		_fillPaint.IsAntialias = true;
		// In mode 2, each index triple is one triangle, and triples with an out-of-range index are
		// skipped.
		if (record.Mode == 2)
		{
			for (int i = 0; i + 2 < shapes.Length; i += 3)
			{
				int v0 = (int)shapes[i];
				int v1 = (int)shapes[i + 1];
				int v2 = (int)shapes[i + 2];
				if (v0 >= 0 && v1 >= 0 && v2 >= 0 && v0 < vertexCount && v1 < vertexCount && v2 < vertexCount)
				{
					using var triangle = SKVertices.CreateCopy(
						SKVertexMode.Triangles,
						new[] { VertexPoint(vertices, v0), VertexPoint(vertices, v1), VertexPoint(vertices, v2) },
						new[] { VertexColor(vertices, v0), VertexColor(vertices, v1), VertexColor(vertices, v2) });
					// Dst blending keeps the vertex colours.
					_canvas.DrawVertices(triangle, SKBlendMode.Dst, _fillPaint);
				}
			}
			return;
		}
		// Other modes read index pairs as rectangle corners. Mode 0 shades horizontally and the
		// rest shade vertically; for example, p0 (0,0) and p1 (100,50) in mode 0 shade from (0,0)
		// to (100,0).
		for (int i = 0; i + 1 < shapes.Length; i += 2)
		{
			int upperLeft = (int)shapes[i];
			int lowerRight = (int)shapes[i + 1];
			if (upperLeft >= 0 && lowerRight >= 0 && upperLeft < vertexCount && lowerRight < vertexCount)
			{
				var p0 = VertexPoint(vertices, upperLeft);
				var p1 = VertexPoint(vertices, lowerRight);
				var rect = new SKRect(Math.Min(p0.X, p1.X), Math.Min(p0.Y, p1.Y), Math.Max(p0.X, p1.X), Math.Max(p0.Y, p1.Y));
				var endPoint = record.Mode == 0 ? new SKPoint(p1.X, p0.Y) : new SKPoint(p0.X, p1.Y);
				using var shader = SKShader.CreateLinearGradient(p0, endPoint, new[] { VertexColor(vertices, upperLeft), VertexColor(vertices, lowerRight) }, SKShaderTileMode.Clamp);
				_fillPaint.Shader = shader;
				_canvas.DrawRect(rect, _fillPaint);
				// The shader is cleared so that later draws with the shared fill paint are
				// unaffected.
				_fillPaint.Shader = null;
			}
		}
	}

	private static SKPoint PointOnEllipse(SKRect rect, float degrees)
	{
		// Degrees are measured from +x and turn clockwise on screen, because Skia's y axis points
		// down.
		float radians = degrees * MathF.PI / 180f;
		return new SKPoint(rect.MidX + rect.Width / 2f * MathF.Cos(radians), rect.MidY + rect.Height / 2f * MathF.Sin(radians));
	}

	private void DrawGeometry(bool fill, bool stroke)
	{
		// Draws a snapshot of the shared builder immediately.
		using var path = _geometry.Snapshot();
		DrawPrimitive(path, fill, stroke);
	}

	private void DrawOrAppend(bool fill, bool connect, bool close)
	{
		// Inside a bracket, the geometry is appended (joined or closed as requested) instead of
		// drawn; outside one, it is stroked and optionally filled.
		if (_pathActive && _path is not null)
		{
			using var path = _geometry.Snapshot();
			AppendToPath(path, connect, close);
		}
		else
		{
			DrawGeometry(fill, true);
		}
	}
}
