using System.Buffers;

using System.Buffers.Binary;


using Lornetec.Metafile.Abstractions;

using Lornetec.Metafile.EmfPlus;

using Lornetec.Metafile.Model;

using Lornetec.Metafile.Parsing;

using SkiaSharp;



namespace Lornetec.Metafile.Playback;



internal sealed partial class EmfPlusPlayer : IDisposable

{

    /// <summary>

    /// Whether this build can execute a record, as opposed to merely noting it.

    /// </summary>

    internal static bool IsSupported(EmfPlusRecordType type) => type

        is not (EmfPlusRecordType.MultiFormatStart

            or EmfPlusRecordType.MultiFormatSection

            or EmfPlusRecordType.MultiFormatEnd

            or EmfPlusRecordType.StrokeFillPath

            or EmfPlusRecordType.SerializableObject

            or EmfPlusRecordType.SetTSGraphics

            or EmfPlusRecordType.SetTSClip);



    /// <summary>

    /// Describes the texture brush inside a pen body, for diagnostics; null when

    /// the body is not a pen or its brush has no such description.

    /// </summary>

    private static string? DescribePen(ReadOnlySpan<byte> data, MetafileDocument document)

    {

        // The pen is read only to describe it. Limits are the defaults, not the host's, and the
        // read failure reason is dropped because this is diagnostics only.
        var pen = EmfPlusObjectReader.ReadPen(data, MetafileLimits.Default, out _);

        if (pen is null)

            return null;

        // The paths this temporary pen owns are never stored or kept, so they are disposed here.
        // Kept objects get theirs disposed with the player instead.
        pen.Brush.Boundary?.Dispose();

        pen.CustomStart?.FillPath?.Dispose();

        pen.CustomStart?.LinePath?.Dispose();

        pen.CustomEnd?.FillPath?.Dispose();

        pen.CustomEnd?.LinePath?.Dispose();

        var describe = DescribeBrush(pen.Brush);

        if (describe is null)

            return null;

        return "Pen" + describe;

    }



    /// <summary>

    /// The brush's own description, for diagnostics and <see cref="DescribePen"/>.

    /// </summary>

    private static string? DescribeBrush(PlusBrush? brush)

    {

        byte[]? texture;

        if (brush is null || brush.Kind != PlusBrushKind.Texture || (texture = brush.TextureImage) is null)

            return null;

        // The second dword of a texture image is its image type, and 2 marks a metafile. Bodies
        // shorter than 8 bytes, or with any other type, go to the bitmap decoder for a reason.
        if (texture.Length < 8 || Le.U32(texture, 4) != 2)

        {

            var reason = EmfPlusBitmapDecoder.UnsupportedReason(texture);

            return reason is null ? null : $"TextureBrush({reason})";

        }



        return "TextureBrush(Metafile)";

    }



    /// <summary>

    /// The reason an image body cannot be replayed: a metafile image whose type is

    /// outside 1-5, or a bitmap the decoder does not support; null when it can.

    /// </summary>

    private static string? ImageReplayGate(ReadOnlySpan<byte> body)

    {

        // A metafile image needs 12 bytes so its metafile type at offset 8 can be read. Shorter
        // bodies fall through to the bitmap check even if they claim type 2.
        if (body.Length >= 12 && Le.U32(body, 4) == 2)

        {

            uint type = Le.U32(body, 8);

            // Worked example: type 3 replays and returns null. Type 0 or 6 returns "Image(Metafile
            // type 0)" and "Image(Metafile type 6)".
            return type is < 1 or > 5 ? $"Image(Metafile type {type})" : null;

        }



        return EmfPlusBitmapDecoder.UnsupportedReason(body);

    }



    /// <summary>

    /// Whether the document holds an EMF+ GetDC record, i.e. interleaved EMF sections.

    /// </summary>

    private static bool HasInterleavedSections(MetafileDocument document)

    {

        var records = document.Records;

        for (int i = 0; i < records.Length; i++)

        {

            var record = records[i];

            if (record.Family == RecordFamily.EmfPlus && record.Type == (uint)EmfPlusRecordType.GetDC)

                return true;

        }



        return false;

    }



    /// <summary>

    /// The record's payload: the data after the 12-byte header, as long as the

    /// header's data size says.

    /// </summary>

    private static ReadOnlySpan<byte> PayloadOf(MetafileRecord record, ReadOnlySpan<byte> data)

    {

        var bytes = record.Slice(data);

        // Skips the 12-byte record header and takes exactly the header's data size at offset 8. A
        // size larger than the record makes Slice throw, and Play notes that as a player error.
        return bytes.Slice(12, (int)Le.U32(bytes, 8));

    }



    /// <summary>

    /// Replays the stream. EMF records inside an interleaved section go to the EMF

    /// player; EMF+ records run here. A record that throws is noted and playback

    /// continues with the next one.

    /// </summary>

    private MetafilePlayResult Play()

    {

        // Everything done to the canvas during playback, including the frame clip and offset
        // saves, is undone in the finally block. This holds even when playback throws out of the
        // loop.
        var saved = _canvas.Save();

        try

        {

            // All drawing is confined to the frame rectangle, antialiased at its edges.
            _canvas.ClipRect(_clipRect, SKClipOperation.Intersect, antialias: true);



            var data = _doc.Data.Span;

            var records = _doc.Records;

            bool inSection = false;

            for (int i = 0; i < records.Length; i++)

            {

                var record = records[i];

                // EMF records never reach Execute. Outside a section they are dropped silently and
                // are not counted in RecordsPlayed.
                if (record.Family == RecordFamily.Emf)

                {

                    // EMF records draw only inside an interleaved section.

                    if (inSection && _inherited is not null && record.Type != (uint)EmfRecordType.GdiComment)

                        _inherited.PlayInterleaved(i);

                    continue;

                }



                // Any EMF+ record ends an open section, and the EMF player is told before the next
                // record runs. A second GetDC therefore closes the previous section and opens a
                // new one.
                if (inSection)

                    _inherited?.EndSection();

                // An invalid GetDC does not open a section, so the EMF records after it are
                // skipped.
                inSection = record.Type == (uint)EmfPlusRecordType.GetDC && record.IsValid;

                if (inSection)

                    BaseTransform();



                // Unknown and malformed records are noted by name, are not executed, and are not
                // counted as played.
                if (!record.IsValid)

                {

                    _result.Note(record.Status == RecordStatus.Unknown

                        ? "record:" + EmfPlusRecordTypes.Name((ushort)record.Type)

                        : "malformed:" + EmfPlusRecordTypes.Name((ushort)record.Type));

                    continue;

                }



                try

                {

                    Execute(i, (EmfPlusRecordType)(ushort)record.Type, record.Flags,

                        PayloadOf(record, data));

                }

                catch (Exception ex) when (ex is not OutOfMemoryException)

                {

                    _result.Note("player-error:" + EmfPlusRecordTypes.Name((ushort)record.Type) + ":" + ex.GetType().Name);

                }

                _result.RecordsPlayed++;

            }



            // Notes and counts from interleaved EMF playback are folded into this player's result.
            if (_inherited is not null)

                _result.Merge(_inherited.InterleavedResult);

            _result.Played = true;

            return _result;

        }

        finally

        {

            _canvas.RestoreToCount(saved);

        }

    }



    /// <summary>

    /// Returns the canvas to the base transform before an interleaved section,

    /// first closing any open offset save.

    /// </summary>

    private void BaseTransform()

    {

        // A value of -1 means no offset save is open. Restoring to the stored count drops it.
        if (_bypassSave >= 0)

        {

            _canvas.RestoreToCount(_bypassSave);

            _bypassSave = -1;

            // The canvas state was just unwound, so the clip is marked for reapplying before the
            // next drawing.
            _boundaryChanged = true;

        }



        _canvas.SetMatrix(_surfaceMatrix);

    }



    private void Execute(int recordIndex, EmfPlusRecordType type, ushort flags, ReadOnlySpan<byte> payload)

    {

        switch (type)

        {

            case EmfPlusRecordType.Header:

                {

                    var header = new EmfPlusHeaderRecord(payload, flags);

                    // A DPI of 0, a negative DPI or a DPI of 100000 or more falls back to 96. This
                    // keeps the page-unit scales finite and non-zero.
                    _vx = header.LogicalDpiX is > 0 and < 100_000 ? header.LogicalDpiX : 96;

                    _vy = header.LogicalDpiY is > 0 and < 100_000 ? header.LogicalDpiY : 96;

                    // Header flag bit 0 decides the display-unit meaning in PageUnitScale.
                    _recordedForDisplay = (header.EmfPlusFlagsField & 1) != 0;

                    return;

                }



            case EmfPlusRecordType.SetPageTransform:

                {

                    float scale = Le.F32(payload, 0);

                    // A zero or non-finite scale would make the page matrix singular or NaN, so
                    // the record is rejected and the previous page transform is kept.
                    if (!float.IsFinite(scale) || scale == 0)

                    {

                        _result.Note("page-transform-invalid");

                        return;

                    }



                    // The page unit is the low byte of the record flags.
                    _state = _state with { PageUnit = (byte)flags, PageScale = scale };

                    break;

                }



            case EmfPlusRecordType.SetWorldTransform:

                SetWorldTransform(ReadMatrix(payload, 0));

                break;

            case EmfPlusRecordType.ResetWorldTransform:

                _state = _state with { WorldTransform = SKMatrix.Identity };

                break;

            case EmfPlusRecordType.MultiplyWorldTransform:

                MultiplyWorldTransform(ReadMatrix(payload, 0), flags);

                break;

            case EmfPlusRecordType.TranslateWorldTransform:

                // Translate, scale and rotate are built as matrices and combined through the same
                // flag 0x2000 ordering as MultiplyWorldTransform.
                MultiplyWorldTransform(SKMatrix.CreateTranslation(Le.F32(payload, 0), Le.F32(payload, 4)), flags);

                break;

            case EmfPlusRecordType.ScaleWorldTransform:

                MultiplyWorldTransform(SKMatrix.CreateScale(Le.F32(payload, 0), Le.F32(payload, 4)), flags);

                break;

            case EmfPlusRecordType.RotateWorldTransform:

                MultiplyWorldTransform(SKMatrix.CreateRotationDegrees(Le.F32(payload, 0)), flags);

                break;



            case EmfPlusRecordType.Save:

                PushState(Le.U32(payload, 0), false);

                return;



            case EmfPlusRecordType.Restore:

                PopState(Le.U32(payload, 0), false);

                return;



            case EmfPlusRecordType.BeginContainer:

                BeginContainer(flags, payload);

                return;

            case EmfPlusRecordType.BeginContainerNoParams:

                // The container view opens only when the push succeeded. Otherwise a later
                // EndContainer would find no entry to restore.
                if (PushState(Le.U32(payload, 0), true))

                    OpenContainerView(SKMatrix.Identity);

                return;

            case EmfPlusRecordType.EndContainer:

                PopState(Le.U32(payload, 0), true);

                return;



            case EmfPlusRecordType.SetCompositingMode:

                // Only the low byte of the flags is read. A value of 1 sets CompositingMode; any
                // other value clears it.
                _state = _state with { CompositingMode = (flags & 0xFF) == 1 };

                return;

            case EmfPlusRecordType.SetPixelOffsetMode:

                _state = _state with { PixelOffset = (byte)flags };

                return;

            case EmfPlusRecordType.SetInterpolationMode:

                _state = _state with { Interpolation = (byte)flags };

                return;



            case EmfPlusRecordType.Clear:

                DrawClear(Le.U32(payload, 0));

                return;



            case EmfPlusRecordType.Object:

                ReadObject(recordIndex, flags, payload);

                return;



            case EmfPlusRecordType.DrawImage:

                DrawImage(new EmfPlusDrawImageRecord(payload, flags));

                return;

            case EmfPlusRecordType.DrawImagePoints:

                DrawImagePoints(flags, payload);

                return;



            case EmfPlusRecordType.ResetClip:

            case EmfPlusRecordType.SetClipRect:

            case EmfPlusRecordType.SetClipPath:

            case EmfPlusRecordType.SetClipRegion:

            case EmfPlusRecordType.OffsetClip:

                DrawClip(type, flags, payload);

                return;



            case EmfPlusRecordType.DrawDriverString:

                DrawDriverText(new EmfPlusDrawDriverStringRecord(payload, flags), flags);

                return;



            case EmfPlusRecordType.DrawString:

                DrawString(new EmfPlusDrawStringRecord(payload, flags), flags);

                return;



            case EmfPlusRecordType.FillRects:

            case EmfPlusRecordType.DrawRects:

            case EmfPlusRecordType.FillPolygon:

            case EmfPlusRecordType.DrawLines:

            case EmfPlusRecordType.FillEllipse:

            case EmfPlusRecordType.DrawEllipse:

            case EmfPlusRecordType.FillPie:

            case EmfPlusRecordType.DrawPie:

            case EmfPlusRecordType.DrawArc:

            case EmfPlusRecordType.FillRegion:

            case EmfPlusRecordType.FillPath:

            case EmfPlusRecordType.DrawPath:

            case EmfPlusRecordType.FillClosedCurve:

            case EmfPlusRecordType.DrawClosedCurve:

            case EmfPlusRecordType.DrawCurve:

            case EmfPlusRecordType.DrawBeziers:

                DrawPrimitive(type, flags, payload);

                return;



            // Recognised records without an effect on playback; GetDC opens an

            // interleaved section handled in Play.

            case EmfPlusRecordType.EndOfFile:

            case EmfPlusRecordType.Comment:

            case EmfPlusRecordType.GetDC:

            case EmfPlusRecordType.MultiFormatStart:

            case EmfPlusRecordType.MultiFormatSection:

            case EmfPlusRecordType.MultiFormatEnd:

            case EmfPlusRecordType.SetRenderingOrigin:

            case EmfPlusRecordType.SetAntiAliasMode:

            case EmfPlusRecordType.SetTextRenderingHint:

            case EmfPlusRecordType.SetTextContrast:

            case EmfPlusRecordType.SetCompositingQuality:

                return;

        }

    }



    /// <summary>

    /// Reads a row-vector matrix as stored and returns the column-vector transpose

    /// SkiaSharp concatenates with.

    /// </summary>

    private static SKMatrix ReadMatrix(ReadOnlySpan<byte> data, int offset)

        => new(

            Le.F32(data, offset), Le.F32(data, offset + 8), Le.F32(data, offset + 16),

            Le.F32(data, offset + 4), Le.F32(data, offset + 12), Le.F32(data, offset + 20),

            0, 0, 1);



    private void SetWorldTransform(SKMatrix value)

    {

        // Non-finite results are rejected, so the previous world transform stays in force after an
        // overflowing multiply too.
        if (!IsFinite(value))

        {

            _result.Note("world-transform-invalid");

            return;

        }



        _state = _state with { WorldTransform = value };

    }



    private void MultiplyWorldTransform(SKMatrix value, ushort flags)

    {

        // Flag 0x2000 applies the new matrix after the existing one; otherwise it

        // is applied before it.

        SetWorldTransform((flags & 0x2000) != 0

            ? _state.WorldTransform.PostConcat(value)

            : _state.WorldTransform.PreConcat(value));

    }



    /// <summary>

    /// Pushes the current state under a save or container index; false when the

    /// save depth limit is reached.

    /// </summary>

    private bool PushState(uint index, bool isContainer)

    {

        // The stack depth is capped by the host limits. A push over the cap is noted and nothing
        // is stored.
        if (_stack.Count >= _options.Limits.MaxSaveDepth)

        {

            _result.Note("save-depth");

            return false;

        }



        _stack.Add((index, isContainer, _state));

        return true;

    }



    /// <summary>

    /// Restores the state saved under the index, dropping every entry above it.

    /// </summary>

    private void PopState(uint index, bool isContainer)

    {

        // The search starts at the top, so a reused index matches its most recent entry. Saves and
        // containers are matched separately, so a Restore never ends a container.
        for (int i = _stack.Count - 1; i >= 0; i--)

        {

            if (_stack[i].Item1 == index && _stack[i].Item2 == isContainer)

            {

                var before = _state.Clip;

                _state = _stack[i].Item3;

                // Entries above the match are dropped with it, so closing an outer save also
                // closes any saves nested inside it.
                _stack.RemoveRange(i, _stack.Count - i);

                // The clip is compared by reference. Any different clip object marks the canvas
                // clip for reapplying.
                if (!ReferenceEquals(before, _state.Clip))

                    _boundaryChanged = true;

                return;

            }

        }



        // An index with no matching entry is recorded rather than ignored silently.

        _result.Note(isContainer ? "endcontainer-unknown" : "restore-unknown-state");

    }



    /// <summary>

    /// Begins a container: pushes the state and maps the container's unit

    /// rectangle onto its destination rectangle.

    /// </summary>

    private void BeginContainer(ushort flags, ReadOnlySpan<byte> payload)

    {

        // The payload holds the destination rect at 0, the unit rect at 16 and the container index
        // at 32. If either rect fails to read, nothing is pushed.
        if (!EmfPlusObjectReader.TryReadRect(payload, 0, false, out var dest)

            || !EmfPlusObjectReader.TryReadRect(payload, 16, false, out var unit)

            || !PushState(Le.U32(payload, 32), true))

        {

            return;

        }



        var view = SKMatrix.Identity;

        // A zero-width or zero-height unit rect cannot be mapped, so the container opens with an
        // identity view.
        if (unit.Width != 0 && unit.Height != 0)

        {

            var (unitDpiX, unitDpiY) = PageUnitScale((byte)flags);

            var (canvasDpiX, canvasDpiY) = PageUnitScale(_state.PageUnit);

            // The scale converts the container's unit, taken from the flags, into the current page
            // units. Worked example: flags pixel (1) with a current page unit of inch at 96 DPI
            // and scale 1 gives 1/96.
            float scaleX = unitDpiX / (canvasDpiX * _state.PageScale);

            float scaleY = unitDpiY / (canvasDpiY * _state.PageScale);

            view = SKMatrix.CreateScaleTranslation(

                dest.Width / (unit.Width * scaleX),

                dest.Height / (unit.Height * scaleY),

                dest.Left - (unit.Left * dest.Width / unit.Width),

                dest.Top - (unit.Top * dest.Height / unit.Height));

        }



        OpenContainerView(view);

    }



    /// <summary>

    /// Opens a container: folds the current page scale, world transform and the

    /// container's own map into the container transform, then resets the world

    /// transform and page settings to their defaults and moves the current clip

    /// into the container's base clip.

    /// </summary>

    private void OpenContainerView(SKMatrix view)

    {

        var pageScale = PageScaleMatrix(in _state);

        var container = _state.ContainerTransform;

        // A page scale that cannot be inverted leaves the container transform as it was. The world
        // transform and page settings are still reset below.
        if (pageScale.TryInvert(out var inverse))

        {

            var combined = container.PreConcat(pageScale);

            combined = combined.PreConcat(_state.WorldTransform);

            combined = combined.PreConcat(view);

            // The inverse page scale cancels the default page scale that PageScaleMatrix applies
            // inside the container. Without it, the page scale would be applied twice.
            container = combined.PreConcat(inverse);

        }



        // If the product overflows, the outer container transform is kept, and the state is still
        // reset.
        if (!IsFinite(in container))

        {

            _result.Note("transform-overflow");

            container = _state.ContainerTransform;

        }



        _state = _state with

        {

            ContainerTransform = container,

            WorldTransform = SKMatrix.Identity,

            PageUnit = PlusState.Default.PageUnit,

            PageScale = PlusState.Default.PageScale,

            BaseClip = _state.Clip,

            Clip = null,

        };

    }



    /// <summary>

    /// The scale from page units to device units for a state's page unit and page scale.

    /// </summary>

    private SKMatrix PageScaleMatrix(in PlusState state)

    {

        var (dpiX, dpiY) = PageUnitScale(state.PageUnit);

        // Worked example: the inch unit at 96 DPI with page scale 0.5 gives a scale of 48 device
        // units per unit.
        return SKMatrix.CreateScale(dpiX * state.PageScale, dpiY * state.PageScale);

    }



    /// <summary>

    /// Device units per page unit. Display units count as device pixels when the

    /// header's flag bit 0 is set, otherwise as 1/100 inch.

    /// </summary>

    private (float DpiX, float DpiY) PageUnitScale(byte unit) => unit switch

    {

        2 => (1, 1), // pixel

        1 => _recordedForDisplay ? (1, 1) : (_vx / 100, _vy / 100), // display

        3 => (_vx / 72, _vy / 72), // point

        4 => (_vx, _vy), // inch

        5 => (_vx / 300, _vy / 300), // document

        6 => (_vx / 25.4f, _vy / 25.4f), // millimetre

        _ => (1, 1),

    };



    /// <summary>

    /// The current transform: the container transform, then the page scale, then

    /// the world transform.

    /// </summary>

    private SKMatrix CanvasTransformContext

    {

        get

        {

            var matrix = _state.ContainerTransform;

            // The order matters: a point maps through world first, then page scale, then
            // container.
            matrix = matrix.PreConcat(PageScaleMatrix(in _state));

            return matrix.PreConcat(_state.WorldTransform);

        }

    }



    private static bool IsFinite(in SKMatrix m)

        => float.IsFinite(m.ScaleX) && float.IsFinite(m.SkewX) && float.IsFinite(m.TransX)

        && float.IsFinite(m.SkewY) && float.IsFinite(m.ScaleY) && float.IsFinite(m.TransY)

        && float.IsFinite(m.Persp0) && float.IsFinite(m.Persp1) && float.IsFinite(m.Persp2);



    private SKColor ResolveColor(uint argb) => ApplyColorTransform(new SKColor(argb));



    /// <summary>

    /// Applies the host colour transform to an ARGB colour, preserving alpha.

    /// </summary>

    private SKColor ApplyColorTransform(SKColor color)

    {

        var transform = _options.ColorTransform;

        // The host transform's alpha is discarded, so transparency always comes from the source
        // colour.
        return transform is null ? color : transform(color).WithAlpha(color.Alpha);

    }



    /// <summary>

    /// Registers an object to be disposed together with the player.

    /// </summary>

    private T Keep<T>(T disposable) where T : IDisposable

    {

        _disposables.Add(disposable);

        return disposable;

    }



    /// <summary>

    /// Clear: fills the frame with the colour unless it is fully transparent.

    /// </summary>

    private void DrawClear(uint argb)

    {

        var color = ResolveColor(argb);

        if (color.Alpha == 0)

            return;

        SetupCanvas();

        // Clear ignores the world, page and container transforms and fills the whole frame
        // rectangle in base coordinates.
        _canvas.SetMatrix(_surfaceMatrix);

        _fillPaint.Reset();

        _fillPaint.IsAntialias = true;

        _fillPaint.Color = color;

        _canvas.DrawRect(_fullDevice, _fillPaint);

    }



    private void ReadObject(int recordIndex, ushort flags, ReadOnlySpan<byte> payload)

    {

        var object_ = new EmfPlusObjectRecord(payload, flags);

        // Only ids 0 to 63 are stored, because the object table is indexed directly by id.
        if (object_.ObjectId >= 64)

        {

            _result.Note("object-id-out-of-range");

            return;

        }



        PlusObject? value;

        // The continued map is keyed by record index. The record that completes an object
        // therefore builds it, and earlier continued pieces return without storing anything.
        if (_continuedByLast.TryGetValue(recordIndex, out var continued))

        {

            value = continued.Complete

                ? BuildObject(object_.ObjectType, continued)

                : new PlusBrokenObject("continued-object-incomplete");

        }

        else if (object_.IsContinued)

        {

            return;

        }

        else

        {

            value = BuildObjectCore(object_.ObjectType, recordIndex, null, object_.Chunk);

        }



        if (value is PlusBrokenObject broken)

            _result.Note(broken.Reason);

        // A new object always overwrites the slot, including with a broken object.
        _objects[(int)object_.ObjectId] = value;

    }



    private PlusObject BuildObject(EmfPlusObjectType type, EmfPlusContinuedObject continued)

    {

        if (type == EmfPlusObjectType.Image)

        {

            // The second dword of an image body is its type; 2 marks a metafile.

            var body = ImageBody(in continued);

            // Image data is not copied here. PlusImage holds the first record and the continuation
            // so it can read its data later.
            return new PlusImage(continued.FirstRecord, continued,

                body.Length >= 8 && Le.U32(body, 4) == 2);

        }



        // Other continued objects are assembled into one buffer before reading.

        byte[] assembled = new byte[(int)continued.TotalSize];

        int length = _doc.AssembleContinuedObject(in continued, assembled);

        return BuildObjectCore(type, continued.FirstRecord, continued,

            assembled.AsSpan(0, length));

    }



    /// <summary>

    /// An image object's body — the chunk of the first Object record, which for a

    /// continued object is just that record's portion.

    /// </summary>

    private ReadOnlySpan<byte> ImageBody(in EmfPlusContinuedObject continued)

    {

        var record = _doc.Records[continued.FirstRecord];

        return new EmfPlusObjectRecord(PayloadOf(record, _doc.Data.Span), record.Flags).Chunk;

    }



    private PlusObject BuildObjectCore(EmfPlusObjectType type, int recordIndex, EmfPlusContinuedObject? continued, ReadOnlySpan<byte> body)

    {

        var limits = _options.Limits;

        string? reason = null;

        PlusObject? value;

        switch (type)

        {

            case EmfPlusObjectType.Image:

                return new PlusImage(continued?.FirstRecord ?? recordIndex, continued,

                    body.Length >= 8 && Le.U32(body, 4) == 2);

            case EmfPlusObjectType.ImageAttributes:

                // A body under 16 bytes gets the fallback attributes (4, 0).
                return body.Length >= 16

                    ? new PlusImageAttributes(Le.I32(body, 8), Le.U32(body, 12))

                    : new PlusImageAttributes(4, 0u);

            case EmfPlusObjectType.Brush:

                value = EmfPlusObjectReader.ReadBrush(body, limits, out reason);

                break;

            case EmfPlusObjectType.Pen:

                value = EmfPlusObjectReader.ReadPen(body, limits, out reason);

                break;

            case EmfPlusObjectType.Path:

                var path = EmfPlusObjectReader.ReadPath(body, limits, out reason);

                value = path is null ? null : new PlusPathObject(path);

                break;

            case EmfPlusObjectType.Region:

                value = EmfPlusObjectReader.ReadRegion(body, limits, out reason);

                break;

            case EmfPlusObjectType.Font:

                value = EmfPlusObjectReader.ReadFont(body, out reason);

                break;

            case EmfPlusObjectType.StringFormat:

                value = EmfPlusObjectReader.ReadStringFormat(body, out reason);

                break;

            default:

                return new PlusBrokenObject($"object:{type}");

        }



        // A failed read becomes a broken object that carries the reader's reason, so the notes say
        // what was malformed.
        if (value is null)

            return new PlusBrokenObject($"object-malformed:{type}:{reason}");

        // Only objects that were read successfully have their paths registered for disposal with
        // the player.
        RecordOwnedBoundaries(value);

        return value;

    }



    /// <summary>

    /// Registers the paths a stored object owns so they are disposed with the

    /// player: path and brush boundaries, a pen's brush boundary and cap paths,

    /// and a region's boundaries.

    /// </summary>

    private void RecordOwnedBoundaries(PlusObject value)

    {

        switch (value)

        {

            case PlusPathObject path:

                Keep(path.Path);

                break;

            case PlusBrush brush when brush.Boundary is { } boundary:

                Keep(boundary);

                break;

            case PlusPen pen:

                if (pen.Brush.Boundary is { } brushBoundary)

                    Keep(brushBoundary);

                // Either cap may be null, and each cap may own both a fill path and a line path.
                foreach (var cap in (ReadOnlySpan<PlusCustomCap?>)[pen.CustomStart, pen.CustomEnd])

                {

                    if (cap?.FillPath is { } filled)

                        Keep(filled);

                    if (cap?.LinePath is { } lined)

                        Keep(lined);

                }



                break;

            case PlusRegion region:

                TrackRegionBoundaries(region.Root);

                break;

        }

    }

}
