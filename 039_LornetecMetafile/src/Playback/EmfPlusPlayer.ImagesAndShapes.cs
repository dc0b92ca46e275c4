/*
 * Plays EMF+ image and shape records onto a SkiaSharp canvas and releases what the player holds
 * when it is disposed. An image record looks up a PlusImage in the 64-slot object table and builds
 * an affine map from the source rectangle to a destination parallelogram. That map is placed under
 * the current world transform, and the result either replays a nested metafile or draws a decoded
 * bitmap, using the image attributes' wrap mode when the source leaves the bitmap. Decoded bitmaps
 * and parsed nested documents are cached by record offset, and decoding temporarily reserves
 * pixels from a ledger shared with the nested caches. Shape records build a path and pass it to
 * FillShape or StrokeShape with a brush or pen from the object table. Bad or missing input is
 * recorded with _result.Note and the record is skipped rather than thrown on.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.EmfPlus;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;
using Lornetec.Metafile.Wmf;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

// The EMF+ interpreter: plays the EMF+ records carried in EMR_COMMENT onto the canvas. This part holds image
// drawing (bitmaps and nested metafiles), the shape fill/draw records and the object-table lookups.
internal sealed partial class EmfPlusPlayer : IDisposable
{
    /// <summary>
    /// Releases owned objects, clip paths and the nested caches' claims. The gradient scratch count
    /// is returned to the ledger and then zeroed, so a repeated call releases nothing more from the
    /// ledger.
    /// </summary>
    public void Dispose()
    {
        foreach (var owned in _disposables) owned.Dispose();

        foreach (var path in _clipPaths) path.Dispose();

        // Release the counted claims held by the nested image caches.
        foreach (var (_, cache) in _nestedMetafiles.Values) cache.ReleaseAll();

        _images.Ledger.Release(_gradientScratchBytes);
        _gradientScratchBytes = 0;
        _fillPaint.Dispose();
        _inherited?.Dispose();
    }

    // Walks the region tree with an explicit Stack so a deeply nested region can't overflow the call stack,
    // taking ownership of every node's path.
    private void FreeRegionNodes(PlusRegionNode node)
    {
        var stack = new Stack<PlusRegionNode>();
        stack.Push(node);

        while (stack.TryPop(out var n))
        {
            // A node without a path is still walked for its children; a null child is simply not
            // pushed.
            if (n.Path is { } p) OwnPath(p);

            if (n.Left is { } l) stack.Push(l);

            if (n.Right is { } r) stack.Push(r);
        }
    }

    // Object-table lookup; a failed access notes "<name>-broken" or "<name>-missing".
    private T? ObjectError<T>(uint slot, string name) where T : PlusObject
    {
        // Only slots 0..63 are indexed. A larger slot, an empty slot, or an object of another type
        // (say a pen where a brush was asked for) is noted as missing; only a PlusBrokenObject is
        // noted as broken.
        if (slot < 64 && _objects[slot] is T t) return t;

        if (slot < 64 && _objects[slot] is PlusBrokenObject) _result.Note(name + "-broken");
        else _result.Note(name + "-missing");

        return null;
    }

    // Nearest-neighbour sampling when the graphics state asks for it, the configured halftone sampling otherwise.
    private SKSamplingOptions CompositingOptions() =>
        _state.UsesNearestNeighbor() ? new SKSamplingOptions(SKFilterMode.Nearest) : _options.HalftoneSampling;

    /// <summary>
    /// Turns the record's destination rectangle into the three corners DrawImage expects, and the
    /// source (x, y, width, height) into left/top/right/bottom. For example, dest (10, 20, 30, 40)
    /// gives UL (10, 20), UR (40, 20) and LL (10, 60).
    /// </summary>
    private void DrawDestAt(EmfPlusDrawImageRecord record)
    {
        var (destX, destY, destW, destH) = record.DestRect;
        var srcSpan = record.SrcRect;

        DrawImage(record.ImageId, record.ImageAttributesId, record.SrcUnit,
            new SKRect(srcSpan[0], srcSpan[1], srcSpan[0] + srcSpan[2], srcSpan[1] + srcSpan[3]),
            new SKPoint(destX, destY), new SKPoint(destX + destW, destY), new SKPoint(destX, destY + destH));
    }

    // DrawImagePoints: source rect then a 3-point destination (upper-left, upper-right, lower-left).
    private void DrawImagePointsAt(ushort flags, ReadOnlySpan<byte> body)
    {
        // Offset 24 holds the point count, and only the three-point form is accepted; anything
        // else is noted and the record is dropped.
        if (Le.U32(body, 24) != 3) { _result.Note("drawimagepoints-form"); return; }

        Span<SKPoint> points = stackalloc SKPoint[3];

        // The relative flag (0x0800) takes precedence: the compressed flag (0x4000) is passed on
        // only when the points are not relative.
        bool relative = (flags & 0x0800) != 0;

        if (!EmfPlusObjectReader.TryReadPoints(body, 28, (flags & 0x4000) != 0 && !relative, relative, points, out _))
        {
            _result.Note("malformed:DrawImagePoints"); return;
        }

        // Body layout: attributes id at 0, source unit at 4, source x/y/width/height as floats at
        // 8..24. Width and height are added to x and y to give right and bottom.
        var src = new SKRect(Le.F32(body, 8), Le.F32(body, 12), Le.F32(body, 8) + Le.F32(body, 16), Le.F32(body, 12) + Le.F32(body, 20));
        // The image object id is the low byte of the record flags, not a body field.
        DrawImage((byte)flags, Le.U32(body, 0), Le.I32(body, 4), src, points[0], points[1], points[2]);
    }

    // Draws an image mapping `src` (image pixels) onto the parallelogram ul/ur/ll (the 4th corner implied as
    // ur+ll−ul): the src→destination affine, then the current transform. Reached via DrawImage and DrawImagePoints.
    private void DrawImage(byte objectId, uint attributesId, int srcUnit, SKRect src, SKPoint destUL, SKPoint destUR, SKPoint destLL)
    {
        if (objectId >= 64
            || _objects[objectId] is not PlusImage image)
        {
            _result.Note(objectId < 64 && _objects[objectId] is PlusBrokenObject ? "image-broken" : "drawimage-missing-image");

            return;
        }

        // Source units other than pixels (UnitTypePixel = 2) are noted.
        if (srcUnit != 2)
            _result.Note($"drawimage-src-unit:{srcUnit}");

        // Non-finite edges or an empty or inverted source rectangle are rejected here, because
        // width and height become divisors in the matrix below.
        if (!float.IsFinite(src.Left) || !float.IsFinite(src.Top) || !float.IsFinite(src.Right) || !float.IsFinite(src.Bottom) || src.Width <= 0 || src.Height <= 0)
        {
            _result.Note("drawimage-src-rect");

            return;
        }

        // When no usable current transform is available the record is silently skipped.
        if (!TryGetTransform(out var transform)) return;

        // Maps a source unit along x to (UR−UL)/width and along y to (LL−UL)/height, after moving
        // the source origin to zero. Example: src (0, 0, 100, 50) with UL (10, 10), UR (210, 10),
        // LL (10, 110) gives a scale of 2 on both axes, so source (100, 50) lands on (210, 110),
        // the implied fourth corner.
        var srcToThirds = new SKMatrix((destUR.X - destUL.X) / src.Width, (destLL.X - destUL.X) / src.Height, destUL.X,
            (destUR.Y - destUL.Y) / src.Width, (destLL.Y - destUL.Y) / src.Height, destUL.Y, 0, 0, 1)
            .PreConcat(SKMatrix.CreateTranslation(-src.Left, -src.Top));

        // PreConcat applies the source-to-destination map first and the world transform after it.
        var combined = transform.PreConcat(srcToThirds);

        if (!SaneMatrix(in combined))
        {
            _result.Note("transform-overflow"); return;
        }

        PrepareCanvas();

        // A metafile image skips bitmap decoding; the combined matrix becomes its placement and
        // the source rectangle its picture frame.
        if (image.IsMetafile)
        {
            PlayNestedMetafile(image, src, combined);

            return;
        }

        // The decoded image may be smaller than its declared size (downsampled); scale the source into it.
        var pictureImage = GetMaterializedImage(image, out var pictureSize);

        if (pictureImage is null || pictureSize.Width <= 0 || pictureSize.Height <= 0) return;

        // Ratio of decoded to declared size. Example: declared 1000×500 decoded to 250×125 gives
        // sx = sy = 0.25, and the 1/sx scale stretches the smaller bitmap back over the declared
        // area.
        float sx = (float)pictureImage.Width / pictureSize.Width, sy = (float)pictureImage.Height / pictureSize.Height;
        var sampleMap = combined.PreConcat(SKMatrix.CreateScale(1 / sx, 1 / sy));

        if (!SaneMatrix(in sampleMap))
        {
            _result.Note("transform-overflow"); return;
        }

        var imageBounds = new SKRect(0, 0, pictureImage.Width, pictureImage.Height);
        float pad = _state.PixelOffset();
        // The source is shifted by the pixel offset and converted into decoded-pixel units, e.g.
        // left 10 with pad 0.5 and sx 0.25 gives 2.625.
        var padded = new SKRect((src.Left + pad) * sx, (src.Top + pad) * sy, (src.Right + pad) * sx, (src.Bottom + pad) * sy);
        // This translation cancels the pad in the mapping, so the sampled region moves by pad
        // pixels inside the image while its destination stays where the record put it.
        sampleMap = sampleMap.PreConcat(SKMatrix.CreateTranslation(-pad * sx, -pad * sy));
        // From here on, canvas coordinates are decoded-bitmap pixels, so rectangles in image space
        // also serve as destination rectangles.
        _canvas.SetMatrix(sampleMap);

        _fillPaint.Reset();
        _fillPaint.IsAntialias = true;

        PlusImageAttributes? attributes = attributesId < 64 ? _objects[attributesId] as PlusImageAttributes : null;
        // The 0.001 tolerance, in decoded pixels, keeps float rounding at the edges from counting
        // as leaving the bitmap.
        bool insideImage = padded.Left >= -0.001f && padded.Top >= -0.001f
            && padded.Right <= pictureImage.Width + 0.001f && padded.Bottom <= pictureImage.Height + 0.001f;

        // A clamp (4) to a fully transparent color draws only the part inside the bitmap.
        bool transparentClamp = attributes is not null && attributes.WrapMode == 4 && attributes.ClampColor >> 24 == 0;

        // The plain path clips the source to the bitmap. If none of it overlaps the bitmap,
        // nothing is drawn and ImagesDrawn is not counted.
        if (insideImage || attributes is null || transparentClamp)
        {
            if (!padded.IntersectsWith(imageBounds)) return;

            padded.Intersect(imageBounds);
            _canvas.DrawImage(pictureImage, padded, padded, CompositingOptions(), _fillPaint);
        }
        else
        {
            // Reached only when the source leaves the bitmap and the attributes carry a wrap mode
            // or an opaque clamp color.
            DrawImageWithWrapMode(pictureImage, imageBounds, padded, attributes);
        }

        // Counts bitmaps only; nested metafiles are counted in PlayNestedMetafile.
        _result.ImagesDrawn++;
    }

    // DrawImage through the image attributes' WrapMode when the mapped source leaves the bitmap.
    private void DrawImageWithWrapMode(SKImage image, SKRect bounds, SKRect destination, PlusImageAttributes attributes)
    {
        // Clamp (4): destination pixels outside the bitmap get the attribute's ClampColor, a fill not an image sample.
        if (attributes.WrapMode == 4)
        {
            _fillPaint.Color = ToSkColor(attributes.ClampColor);

            // An even-odd path of the destination and the bitmap bounds fills where exactly one of
            // them covers. The clip to the destination then leaves just the area outside the
            // bitmap.
            using var clampPath = new SKPathBuilder();

            clampPath.AddRect(destination, SKPathDirection.Clockwise);
            clampPath.AddRect(bounds, SKPathDirection.CounterClockwise);
            clampPath.FillType = SKPathFillType.EvenOdd;

            using var clampRing = clampPath.Detach();
            // Save and RestoreToCount keep the clip to this ring, so the later image draw is not
            // limited by it.
            int save = _canvas.Save();
            _canvas.ClipRect(destination, SKClipOperation.Intersect, true);
            _canvas.DrawPath(clampRing, _fillPaint);
            _canvas.RestoreToCount(save);

            var intersection = destination;

            if (intersection.IntersectsWith(bounds))
            {
                intersection.Intersect(bounds);
                // The paint is reset so the clamp color does not tint the bitmap drawn over the
                // overlap.
                _fillPaint.Reset();
                _fillPaint.IsAntialias = true;
                _canvas.DrawImage(image, intersection, intersection, CompositingOptions(), _fillPaint);
            }

            return;
        }

        (SKShaderTileMode tileX, SKShaderTileMode tileY) = attributes.WrapMode switch
        {
            1 => (SKShaderTileMode.Mirror, SKShaderTileMode.Repeat), // TileFlipX
            2 => (SKShaderTileMode.Repeat, SKShaderTileMode.Mirror), // TileFlipY
            3 => (SKShaderTileMode.Mirror, SKShaderTileMode.Mirror), // TileFlipXY
            _ => (SKShaderTileMode.Repeat, SKShaderTileMode.Repeat)
        };

        // Wrap modes other than 1..4, including 0, fall to Repeat on both axes. The shader samples
        // in bitmap pixels, which the canvas matrix already maps to the destination.
        using var imageShader = SKShader.CreateImage(image, tileX, tileY, CompositingOptions());
        _fillPaint.Shader = imageShader;
        _canvas.DrawRect(destination, _fillPaint);
        // The shader is detached because _fillPaint is shared across draws and the shader is
        // disposed at the end of this scope.
        _fillPaint.Shader = null;
    }

    // The decoded bitmap for an image object, cached per record offset.
    private SKImage? GetMaterializedImage(PlusImage image, out SKSizeI size)
    {
        var record = _doc.Records[image.RecordIndex];

        // A cache hit returns the stored image and size without rebuilding or decoding the
        // payload.
        if (_images.TryGet(record.Offset, 43, out var cached, out size)) return cached;

        byte[]? rented = null;

        try
        {
            // The payload may be a span over the rented array, so decoding must finish before the
            // finally block returns the buffer to the pool.
            var payload = MaterializeObjectChunk(image, out rented);
            return DecodeAndCache(record.Offset, payload, out size);
        }
        finally
        {
            if (rented is not null) ArrayPool<byte>.Shared.Return(rented);
        }
    }

    // The object's payload: a continued object is assembled into a rented buffer, otherwise the record's own chunk.
    private ReadOnlySpan<byte> MaterializeObjectChunk(PlusImage slot, out byte[]? rented)
    {
        rented = null;

        if (slot.Continued is { } continued)
        {
            // Rent can hand back a larger array, so the span is trimmed to the length actually
            // assembled.
            rented = ArrayPool<byte>.Shared.Rent((int)continued.TotalSize);
            int length = _doc.AssembleContinuedObject(in continued, rented);
            return rented.AsSpan(0, length);
        }

        var record = _doc.Records[slot.RecordIndex];
        // A single-record object needs no buffer, and rented stays null so nothing is returned to
        // the pool.
        return new EmfPlusObjectRecord(RecordData(record, _doc.Data.Span), record.Flags).Chunk;
    }

    // Decodes a raw image payload at `recordOffset` against the shared decode-pixel ledger and caches the
    // result; a declined reservation caches and returns nothing.
    private SKImage? DecodeAndCache(int recordOffset, ReadOnlySpan<byte> payload, out SKSizeI size)
    {
        var limits = _options.Limits;
        // The reserved amount counts against the shared ledger only while this decode runs, and
        // the finally block releases it whether the decode succeeds or throws. A result of zero or
        // less means nothing was granted.
        long aggregate = _images.Ledger.Reserve(limits.DecodePixelBudget, limits.AggregateDecodePixelBudget);
        size = default;

        if (aggregate <= 0)
        {
            _result.Note("image-aggregate-budget");

            _images.Set(recordOffset, 43, null, default);

            return null;
        }

        SKImage? image;
        string? rejection;

        try
        {
            image = EmfPlusBitmapDecoder.Decode(payload, limits, aggregate, out size, out rejection);
        }
        finally
        {
            _images.Ledger.Release(aggregate);
        }

        if (rejection is not null) _result.Note(rejection);
        else if (image is not null && aggregate < limits.DecodePixelBudget && (long)image.Width * image.Height < Math.Min((long)size.Width * size.Height, limits.DecodePixelBudget)) _result.Note("image-aggregate-downsampled");

        // Rejected decodes are cached as null too, so the same record is not decoded again.
        _images.Set(recordOffset, 43, image, size);

        return image;
    }

    // Plays a metafile image as a nested document under `placement`. Parsed documents (or null for unreadable
    // payloads) are cached per record offset; nested plays share the outer play's record budget.
    private void PlayNestedMetafile(PlusImage image, SKRect picture, SKMatrix placement)
    {
        var record = _doc.Records[image.RecordIndex];

        // Each offset gets its parsed document and its own image cache on the shared ledger. A
        // null document is cached as well, so an unreadable payload is parsed only once.
        if (!_nestedMetafiles.TryGetValue(record.Offset, out var cached))
        {
            cached = (LoadNestedMetafile(image), new MetafileImageCache(_images.Ledger));
            _nestedMetafiles[record.Offset] = cached; // failures cache too (null doc)
        }

        var (doc, documentCache) = cached;

        if (doc is null) return;

        // The budget is created lazily from the options or MaxRecords and kept in _budget. It is
        // also passed into child options, so every level draws from one pool.
        var budget = _budget ??= _options.Budget ?? new PlayBudget(_options.Limits.MaxRecords);

        // The whole nested record count is charged before playing. If too little is left, nothing
        // of the nested document is drawn.
        if (!budget.TrySpend(doc.Records.Length))
        {
            _result.Note("nested-metafile-budget"); return;
        }

        // An EMF child is framed by its own device frame; any other kind uses the source
        // rectangle.
        var bounds = doc.IsEmf ? MetafilePlayer.DeviceFrame(doc) : picture;

        // Save and RestoreToCount undo the child's matrix and clip changes, even on the early
        // return or an exception.
        int save = _canvas.Save();

        try
        {
            _canvas.SetMatrix(placement);

            var childOptions = _options with
            {
                Budget = budget,
                NestingDepth = _options.NestingDepth + 1
            };

            var child = MetafilePlayer.Play(doc, _canvas, bounds, picture, _fonts, childOptions, documentCache);

            // A child that did not play is noted with its reason; its results are not merged and
            // it is not counted as drawn.
            if (!child.Played) { _result.Note("nested-metafile:" + child.NotPlayedReason); return; }

            _result.Merge(child);
            _result.ImagesDrawn++;
        }
        finally
        {
            _canvas.RestoreToCount(save);
        }
    }

    private static bool TryParseNestedMetafile(ReadOnlySpan<byte> bytes, MetafileLimits limits, int nestingDepth,
        [NotNullWhen(true)] out MetafileDocument? doc, out string? rejection)
    {
        doc = null;

        // The payload carries its metafile size at offset 12 and the metafile itself from offset 16.
        if (bytes.Length < 16 || !Le.InRange(16, Le.U32(bytes, 12), bytes.Length))
        {
            rejection = "nested-metafile-malformed";
            return false;
        }

        // ToArray copies the bytes, so the parsed document does not depend on the pooled buffer
        // that LoadNestedMetafile returns once parsing ends.
        var metafile = bytes.Slice(16, (int)Le.U32(bytes, 12)).ToArray();

        // A placeable WMF whose header sits 2 bytes late (two zero bytes at 22..24): drop those two bytes
        // into a fresh array so the header parses.
        if (Le.U32(bytes, 8) == 2 && metafile.Length > 24
            && metafile[22] == 0 && metafile[23] == 0 && WmfMetaHeader.Sniff(metafile.AsSpan(24)) && !WmfMetaHeader.Sniff(metafile.AsSpan(22)))
        {
            // The rebuilt array keeps bytes 0..21 and everything from 24, so it is two bytes
            // shorter. In a 100-byte metafile, byte 24 moves to index 22 and the length becomes
            // 98.
            var prefix = metafile.AsSpan(0, 22);
            var suffix = metafile.AsSpan(24);
            int offset = 0;
            var canonical = new byte[prefix.Length + suffix.Length];
            prefix.CopyTo(canonical.AsSpan(offset, prefix.Length)); offset += prefix.Length;
            suffix.CopyTo(canonical.AsSpan(offset, suffix.Length));
            metafile = canonical;
        }

        // The depth passed in lets the parser apply its nesting limits.
        return MetafileDocument.TryParse(metafile, limits, nestingDepth, out doc, out rejection);
    }

    private MetafileDocument? LoadNestedMetafile(PlusImage image)
    {
        var bytes = MaterializeObjectChunk(image, out var rented);

        try
        {
            if (!TryParseNestedMetafile(bytes, _options.Limits, _options.NestingDepth + 1, out var doc, out var rejection))
            {
                // Malformed payloads keep their own tag, while other parser rejections are
                // prefixed with "nested-metafile:".
                _result.Note(rejection == "nested-metafile-malformed" ? rejection : "nested-metafile:" + rejection);
                return null;
            }

            return doc;
        }
        finally
        {
            if (rented is not null) ArrayPool<byte>.Shared.Return(rented);
        }
    }

    // Fill/draw records for rectangles, polygons, lines, Béziers, ellipses, pies, arcs, paths, regions and curves.
    private void DrawShapeRecord(EmfPlusRecordType type, ushort flags, ReadOnlySpan<byte> body)
    {
        // Shared flag bits: 0x4000 selects compressed coordinates, 0x0800 relative points, and the
        // low byte is the pen, path or region object id.
        bool compressed = (flags & 0x4000) != 0;
        bool relative = (flags & 0x0800) != 0;
        uint objectId = flags & 0xFFu;

        using var builder = new SKPathBuilder();

        switch (type)
        {
            case EmfPlusRecordType.FillRects:
            {
                var brush = ResolveBrush(flags, Le.U32(body, 0));
                int count = (int)Le.U32(body, 4);

                // Each rectangle's start offset must fall inside the body, so a huge count stops
                // at the data. The long arithmetic keeps i × size from overflowing. A compressed
                // rectangle takes 8 bytes and a float one 16, so three compressed rectangles start
                // at 8, 16 and 24.
                for (int i = 0; i < count && 8 + (long)i * (compressed ? 8 : 16) < body.Length; i++)
                {
                    if (EmfPlusObjectReader.TryReadRect(body, 8 + i * (compressed ? 8 : 16), compressed, out var rect))
                        builder.AddRect(rect.Standardized, SKPathDirection.Clockwise);
                }

                using var path = builder.Detach();
                FillShape(path, brush);
                return;
            }

            case EmfPlusRecordType.DrawRects:
            {
                int count = (int)Le.U32(body, 0);

                for (int i = 0; i < count && 4 + (long)i * (compressed ? 8 : 16) < body.Length; i++)
                {
                    if (EmfPlusObjectReader.TryReadRect(body, 4 + i * (compressed ? 8 : 16), compressed, out var rect))
                        builder.AddRect(rect, SKPathDirection.Clockwise);
                }

                using var path = builder.Detach();
                StrokeShape(path, ObjectError<PlusPen>(objectId, "pen"));
                return;
            }

            case EmfPlusRecordType.FillPolygon:
            {
                // The brush id is at 0, the count at 4 and the points at 8; the polygon is closed
                // and filled even-odd.
                if (!TryBuildPolyline(body, 4, 8, compressed, relative, builder, true)) return;

                builder.FillType = SKPathFillType.EvenOdd;

                using var path = builder.Detach();
                FillShape(path, ResolveBrush(flags, Le.U32(body, 0)));
                return;
            }

            case EmfPlusRecordType.DrawLines:
            {
                // DrawLines closes the figure only when flag 0x2000 is set.
                if (!TryBuildPolyline(body, 0, 4, compressed, relative, builder, (flags & 0x2000) != 0)) return;

                using var path = builder.Detach();
                StrokeShape(path, ObjectError<PlusPen>(objectId, "pen"));
                return;
            }

            case EmfPlusRecordType.DrawBeziers:
            {
                if (!TryBuildBeziers(body, compressed, relative, builder)) return;

                using var path = builder.Detach();
                StrokeShape(path, ObjectError<PlusPen>(objectId, "pen"));
                return;
            }

            case EmfPlusRecordType.FillEllipse:
            {
                if (!EmfPlusObjectReader.TryReadRect(body, 4, compressed, out var rect)) return;

                builder.AddOval(rect.Standardized, SKPathDirection.Clockwise);

                using var path = builder.Detach();
                FillShape(path, ResolveBrush(flags, Le.U32(body, 0)));
                return;
            }

            case EmfPlusRecordType.DrawEllipse:
            {
                if (!EmfPlusObjectReader.TryReadRect(body, 0, compressed, out var rect)) return;

                builder.AddOval(rect.Standardized, SKPathDirection.Clockwise);

                using var path = builder.Detach();
                StrokeShape(path, ObjectError<PlusPen>(objectId, "pen"));
                return;
            }

            case EmfPlusRecordType.FillPie:
            {
                // FillPie reads the brush at 0, then two angle floats at 4 and 8, then the
                // rectangle at 12. The final true asks AddArc for a pie wedge.
                if (!EmfPlusObjectReader.TryReadRect(body, 12, compressed, out var rect)) return;

                AddArc(builder, rect, Le.F32(body, 4), Le.F32(body, 8), true);

                using var path = builder.Detach();
                FillShape(path, ResolveBrush(flags, Le.U32(body, 0)));
                return;
            }

            case EmfPlusRecordType.DrawPie:
            case EmfPlusRecordType.DrawArc:
            {
                if (!EmfPlusObjectReader.TryReadRect(body, 8, compressed, out var rect)) return;

                // The same layout without a brush serves both records; only DrawPie asks AddArc
                // for a wedge.
                AddArc(builder, rect, Le.F32(body, 0), Le.F32(body, 4), type == EmfPlusRecordType.DrawPie);

                using var path = builder.Detach();
                StrokeShape(path, ObjectError<PlusPen>(objectId, "pen"));
                return;
            }

            case EmfPlusRecordType.FillPath:
            {
                var pathObject = ObjectError<PlusPathObject>(objectId, "path");

                // The stored path belongs to its object and is used directly, not detached or
                // disposed here.
                if (pathObject is not null) FillShape(pathObject.Path, ResolveBrush(flags, Le.U32(body, 0)));

                return;
            }

            case EmfPlusRecordType.DrawPath:
            {
                var pathObject = ObjectError<PlusPathObject>(objectId, "path");

                // For DrawPath the flags hold the path id and the body holds the pen id.
                if (pathObject is not null) StrokeShape(pathObject.Path, ObjectError<PlusPen>(Le.U32(body, 0), "pen"));

                return;
            }

            case EmfPlusRecordType.FillRegion:
                FillRegion(objectId, ResolveBrush(flags, Le.U32(body, 0)));
                return;

            case EmfPlusRecordType.FillClosedCurve:
            {
                if (!TryBuildCurve(body, 4, 8, compressed, relative, true, 0, int.MaxValue, builder)) return;

                using var path = builder.Detach();
                // Flag 0x2000 selects winding fill; without it the curve fills even-odd.
                path.FillType = (flags & 0x2000) != 0 ? SKPathFillType.Winding : SKPathFillType.EvenOdd;
                FillShape(path, ResolveBrush(flags, Le.U32(body, 0)));
                return;
            }

            case EmfPlusRecordType.DrawClosedCurve:
            {
                if (!TryBuildCurve(body, 0, 4, compressed, relative, true, 0, int.MaxValue, builder)) return;

                using var path = builder.Detach();
                StrokeShape(path, ObjectError<PlusPen>(objectId, "pen"));
                return;
            }

            case EmfPlusRecordType.DrawCurve:
            {
                // Values above int.MaxValue are clamped so the cast cannot turn negative.
                int firstSegment = (int)Math.Min(Le.U32(body, 4), (uint)int.MaxValue);
                int segmentCount = (int)Math.Min(Le.U32(body, 8), (uint)int.MaxValue);

                // DrawCurve ignores the relative flag and passes false.
                if (!TryBuildCurve(body, 0, 12, compressed, false, false, firstSegment, segmentCount, builder)) return;

                using var path = builder.Detach();
                StrokeShape(path, ObjectError<PlusPen>(objectId, "pen"));
                return;
            }

            default:
                return;
        }
    }

    // Flag 0x8000 marks the value as an inline ARGB solid color rather than a brush object id.
    private PlusBrush? ResolveBrush(ushort flags, uint brushIdOrColor)
    {
        if ((flags & 0x8000) == 0) return ObjectError<PlusBrush>(brushIdOrColor, "brush");

        // SKColor(uint) reads the value as 0xAARRGGBB.
        return PlusBrush.SolidColor(new SKColor(brushIdOrColor));
    }

    private bool TryBuildPolyline(ReadOnlySpan<byte> body, int countOffset, int pointsOffset, bool compressed, bool integerPoints, SKPathBuilder builder, bool closed)
    {
        int count = (int)Le.U32(body, countOffset);

        // A zero count drops the record without a note.
        if (count == 0) return false;

        // The size check comes before renting, so an inflated count cannot rent a huge array.
        if (!PointCountFits(body, pointsOffset, count, compressed, integerPoints))
        {
            _result.Note("malformed-points");

            return false;
        }

        // The rented array can be longer than count; only the first count entries are read or
        // drawn.
        var points = ArrayPool<SKPoint>.Shared.Rent(count);

        try
        {
            if (!EmfPlusObjectReader.TryReadPoints(body, pointsOffset, compressed && !integerPoints, integerPoints, points.AsSpan(0, count), out _))
            {
                _result.Note("malformed-points");

                return false;
            }

            builder.MoveTo(points[0]);

            for (int i = 1; i < count; i++) builder.LineTo(points[i]);
            if (closed) builder.Close();

            return true;
        }
        finally
        {
            ArrayPool<SKPoint>.Shared.Return(points);
        }
    }

    private bool TryBuildBeziers(ReadOnlySpan<byte> body, bool compressed, bool integerPoints, SKPathBuilder builder)
    {
        int count = (int)Le.U32(body, 0);

        // Fewer than four points cannot make one cubic, and the record is dropped without a note.
        if (count < 4) return false;

        if (!PointCountFits(body, 4, count, compressed, integerPoints))
        {
            _result.Note("malformed-points");

            return false;
        }

        var points = ArrayPool<SKPoint>.Shared.Rent(count);

        try
        {
            if (!EmfPlusObjectReader.TryReadPoints(body, 4, compressed && !integerPoints, integerPoints, points.AsSpan(0, count), out _))
            {
                _result.Note("malformed-points");

                return false;
            }

            builder.MoveTo(points[0]);

            // After the start point, points are taken in threes; a partial triple at the end is
            // ignored. Six points give one cubic from points 1..3, and points 4 and 5 are dropped.
            for (int i = 1; i + 2 < count; i += 3) builder.CubicTo(points[i], points[i + 1], points[i + 2]);

            return true;
        }
        finally
        {
            ArrayPool<SKPoint>.Shared.Return(points);
        }
    }

    // Whether `count` points can fit in the body from `pointsOffset`, given the smallest encoding per point
    // (relative: 2 bytes, compressed: 4 bytes, float: 8 bytes).
    private static bool PointCountFits(ReadOnlySpan<byte> body, int pointsOffset, int count, bool compressed, bool integerPoints)
    {
        // Uses the smallest encoding for each point, so the check only rules out counts that
        // cannot fit at all.
        int minPointSize = integerPoints ? 2 : compressed ? 4 : 8;
        long available = (long)body.Length - pointsOffset;

        // Dividing the available bytes avoids overflowing count × size. Example: 40 bytes with
        // points at 8 leaves 32, which fits at most 4 float points.
        return count > 0 && available >= 0 && count <= available / minPointSize;
    }
}
